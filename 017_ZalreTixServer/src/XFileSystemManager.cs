namespace ZalreTix.Server
{
    using System;
    using Com.EltaNex.Common.DocumentService;
    using Com.EltaNex.Common.CalneDex;
    using Com.EltaNex.Common.ToolBox;
    using ZalreTix.Remote.Server;
    using ZalreTix.Server.State;

    /// <summary>
    /// Concrete implementation of <see cref="IXFileSystemManager"/>
    /// </summary>
    internal class XFileSystemManager : XBaseService, IXFileSystemManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XFileSystemManager"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public XFileSystemManager(IServerStateContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Saves the document on file system.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">Sets the read only.</param>
        /// <param name="updateFileDate">if set to <c>true</c> [update file date].</param>
        public void SaveLastReleaseOnFS(Guid documentId, string path, bool setReadOnly, bool updateFileDate)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);
            // The save must run before the date update, because that update acts on the file just
            // written.
            FileSystemManager.SaveLatestReleaseOnFS(doc, path, setReadOnly);

            if (updateFileDate)
            {
                // The file is stamped with the document's update date rather than the time of
                // export.
                FileHelper.SetSecureLastUpdateDate(path, doc.DateUpdate);
            }
        }

        /// <summary>
        /// Saves the release on FS.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadonly">Sets the read-only attribute.</param>
        /// <param name="updateFileDate">Whether the file date should be updated</param>
        public void SaveReleaseOnFS(Guid releaseId, string path, bool setReadonly, bool updateFileDate)
        {
            this.Assert();

            IRelease release = this.LoadRelease(releaseId, true);
            FileSystemManager.SaveReleaseOnFS(release, path, setReadonly);

            if (updateFileDate)
            {
                // For a single release the file is stamped with the release creation date.
                FileHelper.SetSecureLastUpdateDate(path, release.DateCreate);
            }
        }

        /// <summary>
        /// Deletes the release from FS.
        /// </summary>
        /// <param name="id">The id.</param>
        public void DeleteReleaseFromFS(Guid id)
        {
            this.Assert();

            // An unknown release is ignored, unlike the strict loads in the save methods.
            var release = this.LoadRelease(id, false);
            if (release != null)
            {
                FileSystemManager.DeleteFromFS(release);
            }
        }
    }
}
