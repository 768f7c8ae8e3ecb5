/*
 * Provides one process-wide PeerManager, made through the object service when the class is first
 * used and handed out as IPeerService.
 */
using System;
using System.IO;
using Com.EltaNex.Common.ToolBox;

// Namespace
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// Singleton of Object service.
    /// </summary>
    public sealed class PeerServiceSingleton
    {

        static private PeerManager m_pm;
        static private Guid m_id;
        /// <summary>
        /// Runs once before first access: registers the PeerManager interceptor, then creates the
        /// instance under the fixed m_id with no arguments; a Create result that is not a
        /// PeerManager fails the cast and with it type initialization.
        /// </summary>
        static PeerServiceSingleton()
        {
            m_id = new Guid("{0285CB42-DD89-46a9-97F7-71697750B323}");
            IObjectService os = ObjectServiceSingleton.Get();
            os.RegisterInterceptor(typeof(PeerManager));
            m_pm = (PeerManager)os.Create(typeof(PeerManager), m_id, new object[0]);
        }

        private PeerServiceSingleton()
        {

        }

        /// <summary>
        /// Get peer service instance
        /// </summary>
        /// <returns></returns>
        static public IPeerService Get()
        {
            // Every call returns the same instance.
            return m_pm;
        }

    }
}
