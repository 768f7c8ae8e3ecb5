/*
 * Adds a context property named "VirtualSpaceService". VirtualizeAttribute puts it into every new
 * context it requests. The runtime then asks the property for an object sink for each object
 * created in that context, and the property answers with a VirtualizedObjectSink that wraps the
 * object and the next sink in the chain.
 */
#region using

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService {
    /// <summary>
    /// Implementation of IContextProperty
    /// </summary>
    /// <see cref="IContextProperty"/>
    /// <see cref="Context.ContextProperties"/>
    public class VirtualizedObjectContextProp 
        
        : IContextProperty, IContributeObjectSink {


        #region IContextProperty Members

        /// <summary>
        /// Any new context is accepted, so this property never blocks a context from being created.
        /// </summary>
        public bool IsNewContextOK(Context newCtx) {
            return true;
        }

        public void Freeze(Context newContext) {
            // no-op
        }

        public String Name {
            get { return "VirtualSpaceService"; }
        }
        #endregion

        #region IContributeObjectSink Members

        /// <summary>
        /// A new sink is built for each object, so every intercepted object has its own target,
        /// type and entity mapping.
        /// </summary>
        public IMessageSink GetObjectSink(MarshalByRefObject obj, IMessageSink nextSink) {
            Assert.Argument(obj, "obj");
            Assert.Argument(nextSink, "nextSink");

            VirtualizedObjectSink vos;
            Assert.Create(vos = new VirtualizedObjectSink(obj, nextSink));
            return vos;
        }

        #endregion

    }
}
