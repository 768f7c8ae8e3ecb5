#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;

namespace SEInterfaces.UILogic {
	/// <summary>
	/// Folder actions on the UI side; ids are Guids and the owner handles parent any prompts.
	/// </summary>
	public interface IFolderLogic {
        /// <summary>
        /// create a folder
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="description">description</param>
        /// <returns></returns>
        Guid AddFolder(Guid parentFolderId, string name, string description);
        /// <summary>
        /// update the folder information
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        bool UpdateFolder(Guid folderId, string name, string description);

        /// <summary>
        /// Imports files and folders from local paths under parentFolderId.
        /// </summary>
        void AddFilesAndFolders(IntPtr parent, IList<String> paths, Guid parentFolderId);
        /// <summary>
        /// delete folders
        /// </summary>
        /// <param name="guids">input guids</param>
        /// <param name="ownerHandle">handle of the owner to show dialog boxes (question do you really want to delete 'xxx')</param>
        void Archive(IList<Guid> guids, IntPtr ownerHandle);
        /// <summary>
        /// Passing askQuestion as false archives without the confirmation prompt.
        /// </summary>
        void Archive(IList<Guid> guids, IntPtr ownerHandle, Boolean askQuestion);

        /// <summary>
        /// Lets the caller check for invalid documents under a folder before acting on it.
        /// </summary>
        InvalidDocs ContainsInvalidDoc(Guid fid);

        /// <summary>
        /// Forces a sync of the listed folders.
        /// </summary>
        void ForceFolderSynchronization(List<Guid> fids, IntPtr ownerHandle);
	}
}
