using System;

using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.GroupService {
	/// <summary>
	/// Return a unique instance of IGroupservice
	/// </summary>
	public sealed class GroupServiceSingleton {
		/// <summary>
		/// The real group manager
		/// </summary>
		private static GroupManager m_gm = null;
        /// <summary>
        /// The Guid of the GroupManager object
        /// </summary>
        private static Guid m_id;
        /// <summary>
        /// Singleton constructor
        /// </summary>
		static GroupServiceSingleton() {
            // The fixed Guid makes every process ask the object service for the same GroupManager
            // identity, so the instance is shared rather than newly keyed each start.
            m_id = new Guid("{0AF78AE0-2402-4b0d-836F-0E45B2F24B5B}");
			IObjectService os = ObjectServiceSingleton.Get();
			// The interceptor is registered before Create, so the created manager is built with
			// the interceptor already in place.
			os.RegisterInterceptor(typeof(GroupManager));
			m_gm = (GroupManager)os.Create(typeof(GroupManager), m_id);
		}

		private GroupServiceSingleton() {
			// This class is not instanciable by other classes than itself.
		}

		/// <summary>
		/// Returns an instance of IGroupService
		/// </summary>
		/// <returns>The group manager</returns>
		public static IGroupService Get() {
			// Built once in the static constructor, so every call returns the same instance.
			return m_gm;
		}
	}
}
