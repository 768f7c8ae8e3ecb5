/*
 * Exposes one shared folder service, created once in the static constructor through the object
 * service and returned by Get as IFolderService.
 */
using System;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.FolderService
{
    public sealed class FolderServiceSingleton
    {
        private static FolderManager m_fm;
        private static readonly Guid m_id;

        static FolderServiceSingleton()
        {
            m_id = new Guid("{0B187E1A-2240-4af8-93A8-6FFA58802DC6}");

            IObjectService imgr = ObjectServiceSingleton.Get();

            // FolderManager is registered as an interceptor before Create is called with the fixed
            // id and no constructor arguments.
            imgr.RegisterInterceptor(typeof(FolderManager));
            m_fm = (FolderManager)imgr.Create(typeof(FolderManager), m_id, new object[0]);
        }

        private FolderServiceSingleton()
        {
        }

        public static IFolderService Get()
        {
            return m_fm;
        }
    }
}
