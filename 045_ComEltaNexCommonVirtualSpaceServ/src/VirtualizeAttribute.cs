#region using

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.GroupService;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
    /// <summary>
    /// Implementation of IContextAttribute
    /// This class must be implemented to be used with ConstructionCall
    /// In this case, this class is used to Activate the underlying context 
    /// </summary>
    /// <see cref="IContextAttribute"/>
    [AttributeUsage(AttributeTargets.Class)]
    public class VirtualizeAttribute 
        : Attribute, IContextAttribute
    {

        public VirtualizeAttribute()
        { }



        #region IContextAttribute Members

        /// <summary>
        /// Returning false always forces a new context, so every marked object gets its own context
        /// carrying the interception property.
        /// </summary>
        public bool IsContextOK(Context ctx,
            IConstructionCallMessage msg)
        {
            return false;
        }

        /// <summary>
        /// Adds the property that contributes the intercepting sink to the new context; msg and its
        /// property list must be present or Assert fails.
        /// </summary>
        public void GetPropertiesForNewContext(
            IConstructionCallMessage msg)
        {
            Assert.Argument(msg, "msg");
            Assert.IsValid(msg.ContextProperties);

            VirtualizedObjectContextProp vocp;
            Assert.Create(vocp = new VirtualizedObjectContextProp());
            msg.ContextProperties.Add(vocp);
        }

        #endregion

    }
}
