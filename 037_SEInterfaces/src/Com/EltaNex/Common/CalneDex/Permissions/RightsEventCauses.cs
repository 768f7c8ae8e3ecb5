/*
 * Enumerates the operations that can raise a rights event, so that permission error messages can
 * name their cause.
 */
namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Helping possibly building right error messages
    /// </summary>
    public enum RightsEventCauses
    {
        /// <summary>
        /// The members up to DropFiles take implicit values 0 through 16, so the explicit numbering
        /// from 17 continues without overlap and every value stays distinct.
        /// </summary>
        SavePermissionFolderStart,
        savePermissionFolder,
        CreateOrModifyFolder,
        MoveFolderToStart,
        MoveFolderTo,
        DeleteFolder,
        DeleteFolderStart,
        UndeleteFolderStart,
        UndeleteFolder,
        AddDocument,
        DeleteDocument,
        UndeleteDocument,
        MoveDocumentTo,
        SavePermissionDocument,
        SavePermissionGroupStart,
        SavePermissionGroup,
        /// <summary>
        /// A member inserted before DropFiles would push it to 17, where it would collide with
        /// AddModifDocument.
        /// </summary>
        DropFiles,
        // names the callers of the other generation use
        AddModifDocument = 17,
        AttachDocumentCheckOut = 18,
        AttachDocumentReadOnly = 19,
        ChangeAttribute = 20,
        CopyList = 21,
        CreateDocument = 22,
        CreateFolder = 23,
        CreateSubFolders = 24,
        DENIED_RIGHT_ADD = 25,
        DENIED_RIGHT_ADD_LOCKED = 26,
        DENIED_RIGHT_READ = 27,
        DENIED_RIGHT_READ_LOCKED = 28,
        DENIED_RIGHT_READ_OR_WRITE = 29,
        DROP_EVENT = 30,
        DeleteList = 31,
        DocumentDelete = 32,
        DocumentRight = 33,
        FolderMove = 34,
        ModifyDocument = 35,
        MoveList = 36,
        MoveTo = 37,
        RIGHT_DOCUMENT_DELETION = 38,
        RIGHT_FOLDER_DELETION = 39,
        Rename = 40,
        Restore = 41,
        RestoreMulti = 42,
        RestoreOne = 43,
        SimpleList = 44,
        /// <summary>
        /// Undefined is 45, not zero, so default(RightsEventCauses) is SavePermissionFolderStart
        /// rather than Undefined.
        /// </summary>
        Undefined = 45,
        UpdateCanceledEvent = 46
    }
}
