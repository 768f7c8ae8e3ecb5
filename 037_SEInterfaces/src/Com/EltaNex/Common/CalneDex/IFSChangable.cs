/*
 * Pairs the FSChanged event with an OnFSChanged entry point taking its arguments.
 */
using Com.EltaNex.Common.VirtualSpaceService;
namespace Com.EltaNex.Common.CalneDex
{
    public interface IFSChangable : ISEObject
    {
        event FSChangedHandler FSChanged;
        void OnFSChanged(FSChangedArgs args);
    }
}
