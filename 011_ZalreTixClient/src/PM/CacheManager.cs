using System;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// enum for the cache usage
    /// </summary>
    public enum CacheType
    {
        /// <summary>
        /// cache contact
        /// </summary>
        Peer,
        /// <summary>
        /// cache working groups
        /// </summary>
        Group,
        /// <summary>
        /// cache folders
        /// </summary>
        folder,
        /// <summary>
        /// cache documents
        /// </summary>
        Document,
        /// <summary>
        /// cache versions
        /// </summary>
        Release,
    }

    /// <summary>
    /// Cache the Xobject in order to avoid remote access
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// remove all objects from local cache
        /// </summary>
        void ClearAll();
        /// <summary>
        /// Remove the Object from local cache
        /// </summary>
        /// <param name="cacheType">Object Type</param>
        /// <param name="objectId">Objrct id</param>
        void Remove(CacheType cacheType, Guid objectId);
        /// <summary>
        /// Get the dto from local cache. Return null if it not be cached
        /// </summary>
        /// <param name="cacheType">Object Type</param>
        /// <param name="objectId">Objrct id</param>
        /// <returns>dto</returns>
        IXObject Get(CacheType cacheType, Guid objectId);

        /// <summary>
        /// update the contact in cache
        /// </summary>
        /// <param name="peer">contact to update</param>
        /// <returns>the updated contact</returns>
        XPeer Update(XPeer peer);
        /// <summary>
        /// update the contacts in cache batch mode
        /// </summary>
        /// <param name="peers">contact list to update</param>
        void Update(IEnumerable<XPeer> peers);
        /// <summary>
        /// update the release in cache
        /// </summary>
        /// <param name="releases">release to update</param>
        void Update(IEnumerable<XRelease> releases);
        /// <summary>
        /// update the group list in cache
        /// </summary>
        /// <param name="groups">group list to update</param>
        void Update(IEnumerable<XGroup> groups);
        /// <summary>
        /// update the document is cache
        /// </summary>
        /// <param name="document">document to update</param>
        /// <returns>the updated document</returns>
        XDocument Update(XDocument document);
        /// <summary>
        /// update the folder in cache
        /// </summary>
        /// <param name="folder">folder to update</param>
        /// <returns>the updated folder</returns>
        XFolder Update(XFolder folder);
        /// <summary>
        /// update the release is cache
        /// </summary>
        /// <param name="release">release to update</param>
        /// <returns>the updated release</returns>
        XRelease Update(XRelease release);
        /// <summary>
        /// update the group is cache
        /// </summary>
        /// <param name="group">group to update</param>
        /// <returns>the updated group</returns>
        XGroup Update(XGroup group);
    }

}
