/*
 * Captures a group as a serializable value object. The constructor copies an IGroup's name, id,
 * dates, author and modifier ids, password, description, type, access flag, tooltip and moderator
 * flag into fields, next to a Permission supplied by the caller. The root folder is reduced to its
 * id, and both path fields start empty rather than being copied. ToolTips and HasModerator are
 * fixed at construction, the remaining values have setters, and ObjectType always reports Group.
 */
using System;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.GroupService;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// Represents a remote group that is shared by multiple machines.
    /// </summary>
    #region RemoteGroup
    [Serializable()]
    public class RemoteGroup :
        IRemoteGroup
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
        private string password;
        private string description;
        private Guid rootFolderId;
        private GroupType type;
        private bool accessGranted;
        private Permission permission;
        /// <summary>
        /// Readonly, so only the constructor sets it, from group.HasModerator.
        /// </summary>
        private readonly bool hasModerator;
        private readonly string toolTips;

        #endregion // Fields

        #region Constructor


        /// <summary>
        /// Returns the text taken from group.ToolTip in the constructor; there is no setter.
        /// </summary>
        public string ToolTips
        {
            get { return toolTips; }
        }

        public bool HasModerator
        {
            get { return hasModerator; }
        }

        /// <summary>
        /// The group is dereferenced immediately and must not be null. The permission is stored
        /// before any group member is read.
        /// </summary>
        public RemoteGroup(IGroup group, Permission perm)
        {
            // permission first
            permission = perm;

            name = group.Name;
            id = group.Id;
            // No path is taken from the group. Both path fields start as empty strings, not null,
            // and change only through their setters.
            seFullPath = string.Empty;
            fullPath = string.Empty;
            dateDelete = group.DateDelete;
            dateUpdate = group.DateUpdate;
            dateCreate = group.DateCreate;
            modifierId = group.ModifierId;
            authorId = group.AuthorId;
            password = group.Password;
            description = group.Description;
            // A group without a root folder is stored as Guid.Empty, so callers test RootFolderId
            // against Guid.Empty rather than checking for null.
            if(group.RootFolder != null)
                rootFolderId = group.RootFolder.Id;
            else
                rootFolderId = Guid.Empty;
            accessGranted = group.AccessGranted;
            type = group.Type;
            toolTips = group.ToolTip;
            hasModerator = group.HasModerator;
        }


        #endregion // Constructor

        #region Properties
        public bool AccessGranted
        {
            get { return accessGranted; }
            set { accessGranted = value; }
        }
        public GroupType Type
        {
            get { return type; }
            set { type = value; }
        }
        public Guid RootFolderId
        {
            get { return rootFolderId; }
            set { rootFolderId = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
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
        /// Fixed to Group with no setter, independent of the constructor input.
        /// </summary>
        public RemoteObjectType ObjectType
        {
            get { return RemoteObjectType.Group; }
        }

        #endregion // Properties
    }

    #endregion // RemoteGroup
}
