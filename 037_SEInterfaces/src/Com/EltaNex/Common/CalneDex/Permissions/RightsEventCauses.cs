namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Helping possibly building right error messages
    /// </summary>
    public enum RightsEventCauses
    {
        /// <summary>
        /// Operation that caused a rights event; Start members mark the first step of an operation.
        /// </summary>
        SavePermissionFolderStart,
        /// <summary>
        /// Saving folder permissions.
        /// </summary>
        savePermissionFolder,
        /// <summary>
        /// Creating or modifying a folder.
        /// </summary>
        CreateOrModifyFolder,
        /// <summary>
        /// First step of moving a folder.
        /// </summary>
        MoveFolderToStart,
        /// <summary>
        /// Moving a folder.
        /// </summary>
        MoveFolderTo,
        /// <summary>
        /// Deleting a folder.
        /// </summary>
        DeleteFolder,
        /// <summary>
        /// First step of deleting a folder.
        /// </summary>
        DeleteFolderStart,
        /// <summary>
        /// First step of restoring a folder.
        /// </summary>
        UndeleteFolderStart,
        /// <summary>
        /// Restoring a folder.
        /// </summary>
        UndeleteFolder,
        /// <summary>
        /// Adding a document.
        /// </summary>
        AddDocument,
        /// <summary>
        /// Deleting a document.
        /// </summary>
        DeleteDocument,
        /// <summary>
        /// Restoring a document.
        /// </summary>
        UndeleteDocument,
        /// <summary>
        /// Moving a document.
        /// </summary>
        MoveDocumentTo,
        /// <summary>
        /// Saving document permissions.
        /// </summary>
        SavePermissionDocument,
        /// <summary>
        /// First step of saving group permissions.
        /// </summary>
        SavePermissionGroupStart,
        /// <summary>
        /// Saving group permissions.
        /// </summary>
        SavePermissionGroup,
        /// <summary>
        /// Dropping files into the shared space.
        /// </summary>
        DropFiles,
    }
}
