// Stand-in for GalleNia.EZNamespaceExtensions (the library Explorer extensions build on): its enums,
// with every member name the callers use; names that mean one thing share one value. The
// item attributes take the values of the shell's SFGAO flags they stand for.
using System;

namespace GalleNia.EZNamespaceExtensions
{
    [Flags]
    public enum NSEItemAttributes : uint
    {
        None = 0,
        CanCopy = 0x1, CANCOPY = CanCopy,
        CanMove = 0x2, CANMOVE = CanMove,
        CANLINK = 0x4,
        BrowsableStorage = 0x8,
        CanRename = 0x10,
        CanDelete = 0x20,
        HasPropSheet = 0x40, HasPropertySheet = HasPropSheet, HASPROPSHEET = HasPropSheet,
        DropTarget = 0x100, Drop = DropTarget, DROPTARGET = DropTarget,
        CopyTo = 0x200,
        Virtual = 0x400,
        ValueAvailable = 0x800,
        Stream = 0x400000,
        Browsable = 0x8000000, BROWSABLE = Browsable,
        FileSystemAncestors = 0x10000000,
        IsFolder = 0x20000000, Folder = IsFolder, FOLDER = IsFolder,
        FileSystem = 0x40000000,
        HasSubFolders = 0x80000000, HasSubFolder = HasSubFolders, HASSUBFOLDER = HasSubFolders, Expandable = HasSubFolders,
    }

    /// <summary>Which children a folder is asked for.</summary>
    [Flags]
    public enum ChildrenType
    {
        Folders = 1,
        NonFolders = 2, Files = NonFolders,
        Streams = 4,
    }

    // Other spellings of ChildrenType's members the callers compare GetChildrenEventArgs.ChildrenType with.
    public static class NSEChildrenType
    {
        public const ChildrenType Folders = ChildrenType.Folders;
    }

    public static class NSEChildTypes
    {
        public const ChildrenType Streams = ChildrenType.Streams;
    }

    public static class ShellObjectType
    {
        public const ChildrenType Folder = ChildrenType.Folders;
        public const ChildrenType NonFolder = ChildrenType.NonFolders;
    }

    public enum NSETarget
    {
        Folder,
    }

    public enum NSEVisibility
    {
        Normal,
        Both,
    }

    public enum ShellColumnDataType
    {
        String,
        Integer,
        Double,
        DateTime, DateAndTime = DateTime,
    }

    public enum ShellColumnFormat
    {
        Left,
        Right,
        Center,
    }

    public enum CategorizerType
    {
        None,
        String,
        Name,
    }

    /// <summary>How GetIconFileAndIndex's IconFile and IconIndex are to be read.</summary>
    public enum IconExtractMode
    {
        Standard,
        UseFileName,
        UseIndexOnly,
        UseDllOrExe,
        FileOrRes,
        Resource,
        RelativePath,
        RelativeTable,
        EmbededFile,
        IfContainedInTheIconFile,
        SystemFile,
        SystemImageList,
        SystemImageListIndex,
        Predefined,
        NamedIcons,
        Delegate,
    }

    public enum OverlayIconType
    {
        None, NoOverlayIcon = None,
        IconFile, File = IconFile, UseIconFromFile = IconFile,
    }

    [Flags]
    public enum GetSystemIconIndexFlags
    {
        ObtainLargeIcon = 0, Jumbo = ObtainLargeIcon,
        ObtainSmallIcon = 1, Small = ObtainSmallIcon,
    }

    public enum DisplayNameFlags
    {
        Normal,
        ForEditing,
    }
}
