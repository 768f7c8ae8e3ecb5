/*
 * Raises FSChanged by starting every subscribed handler asynchronously, so OnFSChanged returns
 * without waiting for them.
 */
using System;
namespace Com.EltaNex.Common.DocumentService {
  internal class FSEventHelper {
    internal void OnFSChanged (Com.EltaNex.Common.CalneDex.IFSChangable fsObject, Com.EltaNex.Common.CalneDex.FSChangedArgs args) {
      if (FSChanged != null) {
        // Each subscriber is invoked separately, because BeginInvoke needs a delegate with one
        // target.
        foreach(Delegate d in FSChanged.GetInvocationList()) {
          Com.EltaNex.Common.CalneDex.FSChangedHandler handler=d as Com.EltaNex.Common.CalneDex.FSChangedHandler;
          if (handler != null) {
            handler.BeginInvoke(fsObject,args,null,null);
          }
        }
      }
    }
    public event Com.EltaNex.Common.CalneDex.FSChangedHandler FSChanged;
  }
}
