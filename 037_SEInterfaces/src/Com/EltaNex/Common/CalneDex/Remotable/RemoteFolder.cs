/*
 * Captures a folder as a serializable value object. The constructor copies an IFolder's identity,
 * paths, dates, author and modifier ids, deletion flag, parent, description and group into fields,
 * next to a Permission supplied by the caller. After construction the object holds no reference to
 * the source folder, so later changes to that folder do not appear here. Every copied value has a
 * getter and a setter, while ObjectType always reports Folder.
 */
using System;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.FolderService;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// Represents a remote folder that is shared by multiple machines.
    /// </summary>
    [Serializable()]
    #region RemoteFolder
    public class RemoteFolder :
        IRemoteFolder
    {
        #region Fields
        private string name;
        private Guid id;

        private string seFullPath;
        private string fullPath;
        private DateTime dateDelete;
        private DateTime dateUpdate;
        private DateTime dateCreate;
        private Guid modifierId;
        private Guid authorId;
        private bool isDeleted;

        private Guid parentId;
        private string description;
        private Guid groupId;
        /// <summary>
        /// Supplied by the caller rather than read from the folder, and replaceable later through
        /// the Permission setter.
        /// </summary>
        private Permission permission;

        #endregion // Fields
        #region Constructor

        /// <summary>
        /// Assigns fields directly from the folder, which is dereferenced and must not be null. The
        /// permission is stored before any folder member is read.
        /// </summary>
        public RemoteFolder(IFolder folder, Permission perm)
        {
            // permission first
            permission = perm;

            name = folder.Name;
            id = folder.Id;
            seFullPath = folder.SEFullPath;
            fullPath = folder.FullPath;
            dateDelete = folder.DateDelete;
            dateCreate = folder.DateCreate;
            dateUpdate = folder.DateUpdate;
            modifierId = folder.ModifierId;
            authorId = folder.AuthorId;
            isDeleted = folder.IsDeleted;
            // The parent link is kept as an id only, so a receiver has to resolve the parent
            // folder separately.
            parentId = folder.ParentId;
            description = folder.Description;
            groupId = folder.GroupId;
        }


        #endregion // Constructor

        #region Properties
        public Guid GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public Guid ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
        public bool IsDeleted
        {
            get { return isDeleted; }
            set { isDeleted = value; }
        }
        public Permission Permission
        {
            get { return permission; }
            set { permission = value; }
        }
        public Guid AuthorId
        {
            get { return authorId; }
            set { authorId = value; }
        }
        public Guid ModifierId
        {
            get { return modifierId; }
            set { modifierId = value; }
        }
        public DateTime DateCreate
        {
            get { return dateCreate; }
            set { dateCreate = value; }
        }
        public DateTime DateUpdate
        {
            get { return dateUpdate; }
            set { dateUpdate = value; }
        }
        public DateTime DateDelete
        {
            get { return dateDelete; }
            set { dateDelete = value; }
        }

        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }
        public string SEFullPath
        {
            get { return seFullPath; }
            set { seFullPath = value; }
        }
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Fixed to Folder with no setter, so it does not depend on any constructor input.
        /// </summary>
        public RemoteObjectType ObjectType
        {
            get { return RemoteObjectType.Folder; }
        }
        #endregion // Properties
    }

    #endregion
}
