/*
 * Captures a peer as a serializable value object by copying an IPeer's name, id, description and
 * creation and update dates in its constructor. Unlike the other remote types, it takes no
 * Permission. Name and Id stay writable, the description and dates are fixed at construction, and
 * ObjectType always reports Peer.
 */
using System;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.PeerService;
namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Represents a remote peer that is shared by multiple machines.
    /// </summary>
    [Serializable()]
    #region RemotePeer
    public class RemotePeer :
        IRemotePeer
    {
        #region Fields
        private string name;
        private Guid id;

        /// <summary>
        /// These three fields are readonly, so only the constructor sets them, and they are exposed
        /// without setters.
        /// </summary>
        private readonly string description;
        private readonly DateTime dateCreate;
        private readonly DateTime dateUpdate;
        #endregion // Fields
        #region Constructor
        public string Description
        {
            get { return description; }
        }


        public DateTime DateCreate
        {
            get { return dateCreate; }
        }


        public DateTime DateUpdate
        {
            get { return dateUpdate; }
        }

        /// <summary>
        /// The peer is dereferenced immediately and must not be null.
        /// </summary>
        public RemotePeer(IPeer peer)
        {
            dateCreate = peer.DateCreate;
            dateUpdate = peer.DateUpdate;
            description = peer.Description;

            name = peer.Name;
            id = peer.Id;
            
        }
        #endregion // Constructor
        #region Properties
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
        public RemoteObjectType ObjectType
        {
            get { return RemoteObjectType.Peer; }
        }
        #endregion // Properties
    }
    #endregion
}
