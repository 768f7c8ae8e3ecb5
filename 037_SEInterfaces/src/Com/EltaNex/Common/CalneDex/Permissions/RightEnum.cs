/*
 * Defines four distinct rights; every other member is an alias sharing one of their values.
 */
namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Read to ChangeRight take 0 to 3, so aliases compare equal: RightEnum.Modify ==
    /// RightEnum.Write is true. ToString on such a value may return any of the names that share it.
    /// </summary>
    public enum RightEnum { Read, Write, Delete, ChangeRight,
        // names the callers of the other generation use
        READ = Read,
        RIGHT_READ = Read,
        ReadObject = Read,
        RIGHT_OBJECT_READ = Read,
        CanRead = Read,
        Consult = Read,
        Get = Read,
        List = Read,
        FilterQueryRead = Read,
        VIEW_RIGHT = Read,
        WRITE = Write,
        Modify = Write,
        ModifyObject = Write,
        Change = Write,
        EDIT = Write,
        RIGHT_OBJECT_WRITE = Write,
        PERM_E_WRITE = Write,
        READ_WRITE = Write,
        ADD = Write,
        Add = Write,
        AddFile = Write,
        SE_FOLDER_CREATE = Write,
        DELETE = Delete,
        Remove = Delete,
        PERM_E_DELETE = Delete,
        ADMIN = ChangeRight,
        ADMINISTRATE = ChangeRight,
        RIGHT_ADMIN = ChangeRight,
        RIGHT_OBJECT_ADMIN = ChangeRight,
        EDIT_RIGHT = ChangeRight,
        ManageObject = ChangeRight,
        SE_FOLDER_GRANT = ChangeRight }
}
