#region

using System;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;

#endregion

namespace Com.EltaNex.Common.DocumentService
{
    /// <summary>
    /// Singleton of Document Service
    /// </summary>
    public sealed class DocumentServiceSingleton
    {
        /// <summary>
        /// Internal singleton
        /// </summary>
        private static readonly DocumentManager m_dm;

        /// <summary>
        /// the instance identifier
        /// </summary>
        private static readonly Guid m_id =
            new Guid("{0B743A0B-6EF8-4efb-BCCF-EB9B33633DA3}");

        /// <summary>
        /// Constructor
        /// </summary>
        static DocumentServiceSingleton()
        {
            // Register the Interceptor
            IObjectService myObjService = ObjectServiceSingleton.Get();
            // The interceptor is registered before Create so the object service can intercept the
            // DocumentManager it builds; the type initializer runs this once per application
            // domain.
            myObjService.RegisterInterceptor(typeof(DocumentManager));

            // create it
            m_dm = (DocumentManager)myObjService.Create(
                typeof(DocumentManager), m_id);
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        private DocumentServiceSingleton()
        {

        }

        /// <summary>
        /// Singleton
        /// </summary>
        /// <returns></returns>
        public static IDocumentService Get()
        {
            // Every caller shares this one DocumentManager, created when the class is first
            // touched.
            return m_dm;
        }
    }
}
