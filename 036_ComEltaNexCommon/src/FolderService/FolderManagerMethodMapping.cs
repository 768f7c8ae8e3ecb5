namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// method_id of FolderManager's replicated methods in mapping.xml (mapping.dll); keep both equal.
    /// </summary>
    public static class FolderManagerMethodMapping
    {
        /// <summary>Any method index, for redo-log lookups.</summary>
        public const int PARTIAL_QUERY = -1;
        public const int MethodIndex_DeleteList = 4;
        public const int MethodIndex_UndeleteList = 5;
        public const int MethodIndex_MoveListTo = 6;
    }

    public static class FolderManager_PermissionsMethodMapping
    {
        public const int MethodIndex_SavePermissionFolderAndSons = 7;
    }
}
