using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Interface of the server file system manager.
    /// </summary>
    public interface IXFileSystemManager
    {
        /// <summary>
        /// Copies the last release in the specified path.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">if set to <c>true</c> [set read only].</param>
        /// <param name="updateFileDate">if set to <c>true</c> [update file date].</param>
        void SaveLastReleaseOnFS(Guid documentId, string path, bool setReadOnly, bool updateFileDate);
        
        /// <summary>
        /// Copies the specified release in the specified path.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadonly">if set to <c>true</c> [set readonly].</param>
        /// <param name="updateFileDate">if set to <c>true</c> [update file date].</param>
        void SaveReleaseOnFS(Guid releaseId, string path, bool setReadonly, bool updateFileDate);
        
        /// <summary>
        /// Deletes the specified release from the file system.
        /// </summary>
        /// <param name="id">The release id.</param>
        void DeleteReleaseFromFS(Guid id);
    }
}
