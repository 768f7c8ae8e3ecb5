using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Base of the core services (peer, group, folder, document managers, virtual space proxy):
    /// remotable objects that live as long as the process.
    /// </summary>
    public abstract class SEService : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
