using System;

namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Type of an XObject.
    /// </summary>
    public enum XObjectType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// A peer.
        /// </summary>
        Peer = 0,
        /// <summary>
        /// A group.
        /// </summary>
        Group = 1,
        /// <summary>
        /// A folder.
        /// </summary>
        Folder = 2,
        /// <summary>
        /// A document.
        /// </summary>
        Document = 3,
        /// <summary>
        /// A release.
        /// </summary>
        Release = 4,
        /// <summary>
        /// A message.
        /// </summary>
        Message = 5,
        FOLDER = Folder,
        DOCUMENT = Document, Contact = Peer
    }

    /// <summary>
    /// Represents an abstract Application Data Object.
    /// </summary>
    public interface IXObject
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        XObjectType ObjectType { get; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        Guid Id { get; }

        /// <summary>
        /// Updates the specified obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        void Update(IXObject obj);

        /// <summary>
        /// Gets a bool indicating if the object is stored in the edocengine repository.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is stored in the local Search database; otherwise, <c>false</c>.
        /// </value>
        bool IsDbObject { get; }

        /// <summary>
        /// Gets the full path of the object.
        /// </summary>
        /// <value>The full path.</value>
        string FullPath { get; }

        /// <summary>
        /// Gets the group id of the object.
        /// </summary>
        /// <value>The group id.</value>
        Guid GroupId { get; }

        /// <summary>
        /// Settable path counterpart to FullPath.
        /// </summary>
        string SEFullPath { get; set; }

        /// <summary>
        /// Raised when this data object changes; subscribers receive DtoChangedArgs.
        /// </summary>
        event EventHandler<DtoChangedArgs> Changed;
    }
}
