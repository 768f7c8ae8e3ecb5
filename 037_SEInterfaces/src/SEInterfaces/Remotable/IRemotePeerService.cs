namespace SEInterfaces.Remotable
{
    using System;

    /// <summary>
    /// Access to the local peer and to peer profiles.
    /// </summary>
    public interface IRemotePeerService
    {
        void AskForSynchronization();

        /// <summary>
        /// Id of the local peer.
        /// </summary>
        Guid Local { get;}
        string SEPath { get;}

        /// <summary>
        /// Looks a peer up by id, one remote call per peer.
        /// </summary>
        IRemotePeer GetPeerById(Guid pid);

        /// <summary>
        /// Returns the picture as raw bytes, the same form UpdateUserInfo accepts.
        /// </summary>
        byte[] GetPeerPicture(Guid pid);

        /// <summary>
        /// Updates the user information (name, description, picture)
        /// </summary>
        /// <param name="pid">the id of the peer</param>
        /// <param name="name">the new name</param>
        /// <param name="description">the new description</param>
        /// <param name="img">the new picture as a byte array</param>
        void UpdateUserInfo(Guid pid, string name, string description, byte[] img);

        /// <summary>
        /// Gets the number of known peers
        /// </summary>
        /// <returns></returns>
        int GetKnowPeersCount();
    }
}
