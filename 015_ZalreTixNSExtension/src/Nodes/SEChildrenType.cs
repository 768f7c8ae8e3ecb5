using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Nodes
{
    /// <summary>
    /// The kinds of children a folder is asked for, under the names the nodes use.
    /// </summary>
    static class SEChildrenType
    {
        public const ChildrenType Folders = ChildrenType.Folders;
        public const ChildrenType Documents = ChildrenType.NonFolders;
    }
}
