using System;

namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Defines Permissions of a peer on a particular object in the Peer File System
    /// </summary>
    public class PeerObjectAndPermission
    {
        /// <summary>
        /// Starts at zero, so an entry grants no permission flags until Perm is assigned.
        /// </summary>
        private int perm = 0;
        /// <summary>
        /// Both ids stay Guid.Empty until set, and nothing here checks that they were.
        /// </summary>
        private Guid objectId;
        private Guid parentObjectId;
        /// <summary>
        /// Type and name stay null until assigned.
        /// </summary>
        private String objectType;
        private String name;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Contains the Permission flags for this entry
        /// </summary>
        public int Perm
        {
            get { return perm; }
            // Any int is stored as given, with no check on which bits are set.
            set { perm = value; }
        }

        /// <summary>
        /// Gets or sets the object id.
        /// The object can be a Group or a Object
        /// </summary>
        /// <value>The object id.</value>
        public Guid ObjectId
        {
            get { return objectId; }
            set { objectId = value; }
        }


        /// <summary>
        /// Gets or sets the object type.
        /// The object can be a Group or a Object
        /// </summary>
        /// <value>The object type.</value>
        public String ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// Gets or sets the parent object id.
        /// The parent object can be a Group or a Peer
        /// </summary>
        /// <value>The parent object id.</value>
        public Guid ParentObjectId
        {
            get { return parentObjectId; }
            set { parentObjectId = value; }
        }

    }
}
