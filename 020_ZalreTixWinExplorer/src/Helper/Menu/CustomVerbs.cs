/*
 * String names for custom menu verbs, kept as constants so callers can share the same text.
 */
namespace ZalreTixWinExplorer.Helper.Menu
{
    /// <summary>
    /// Being const, each value is copied into the code that uses it at compile time, so editing one
    /// here means rebuilding that code too.
    /// </summary>
    public static class CustomVerbs
    {
        public const string DocumentProperties = "DocProperties";
        public const string RemoveFromIndex = "RemoveFromIndex";
        public const string AddToIndex = "AddToIndex";
        public const string ForceSynchro = "ForceSynchro";
        /// <summary>
        /// The value "addDirectory" differs from the constant's name and uses lower camel case,
        /// like several others here.
        /// </summary>
        public const string NewDirectory = "addDirectory";
        public const string Refresh = "refresh";
        public const string ConnectZalreTix = "ConnectZalreTix";
        public const string ChkOutFiles = "ChkOutFiles";
        public const string ModifyDirectory = "modifyDirectory";
        public const string CreateGroup = "createGroup";
        public const string OpenForModification = "openForModification";
        public const string ModifyDocument = "modifyDocument";
        public const string ModifyGroup = "modifyGroup";
        public const string LeaveGroup = "leaveGroup";
        public const string DeleteGroup = "deleteGroup";
        public const string Archive = "archive";
        /// <summary>
        /// Named for documents and folders, but the value is "deleteDocument".
        /// </summary>
        public const string DeleteDocumentsFolders = "deleteDocument";
        public const string History = "history";
        public const string Synchronize = "synchronize";
        public const string UndoCheckOut = "UndoCheckOut";
        /// <summary>
        /// The value is "RemoveFromView", not the constant's name.
        /// </summary>
        public const string RemoveHistory = "RemoveFromView";
        /// <summary>
        /// The only value in this class that contains a space.
        /// </summary>
        public const string ValidateRelease = "Validate release";
        public const string DeleteRelease = "DeleteRelease";
        public const string MergeReleases = "MergeReleases";
        public const string ConnectGroup = "ConnectToGroup";
        public const string RemoveCheckOutFiles = "RemoveCheckOutFiles";
        public const string SynchronizeDocuments = "SynchronizeDocuments";
        public const string OpenReadOnly = "OpenReadOnly";
        public const string MergeConflictReleases = "MergeConflictReleases";
        public const string EmptyBin = "EmptyBin";
        public const string Undelete = "Undelete";
        public const string Destroy = "Destroy";
        public const string Print = "print";
        public const string OpenWith = "openWith";
    }
}
