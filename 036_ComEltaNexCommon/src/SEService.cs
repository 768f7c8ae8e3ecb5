using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Base of the core services (peer, group, folder, document managers, virtual space proxy):
    /// context-bound (their [Virtualize] context intercepts the calls), remotable, living as long as
    /// the process.
    /// </summary>
    public abstract class SEService : ContextBoundObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
