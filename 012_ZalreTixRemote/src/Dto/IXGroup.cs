using System;

namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Summary description for XGroup.
    /// </summary>
    public interface IXGroup : IXObject
    {
        /// <summary>
        /// Gets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>The full path.</value>
        string FullPath { get; }

        /// <summary>
        /// Gets the date delete.
        /// </summary>
        /// <value>The date delete.</value>
        DateTime DateDelete { get; }

        /// <summary>
        /// Gets the date update.
        /// </summary>
        /// <value>The date update.</value>
        DateTime DateUpdate { get; }

        /// <summary>
        /// Gets the date create.
        /// </summary>
        /// <value>The date create.</value>
        DateTime DateCreate { get; }

        /// <summary>
        /// Gets the modifier id.
        /// </summary>
        /// <value>The modifier id.</value>
        Guid ModifierId { get; }

        /// <summary>
        /// Gets the author id.
        /// </summary>
        /// <value>The author id.</value>
        Guid AuthorId { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        /// Gets the root folder id.
        /// </summary>
        /// <value>The root folder id.</value>
        Guid RootFolderId { get; }

        /// <summary>
        /// Gets the type of the group.
        /// </summary>
        /// <value>The type of the group.</value>
        XGroupType GroupType { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has moderator.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has moderator; otherwise, <c>false</c>.
        /// </value>
        bool HasModerator { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }


        /// <summary>
        /// Local peer's own membership state in this group, settable by the server.
        /// </summary>
        bool AmRevoked { get; set; }

        bool PasswordRequired { get; set; }
        bool AmLeft { get; set; }
        /// <summary>
        /// Null means membership is not yet known, which differs from false.
        /// </summary>
        Nullable<bool> AmRegistered { get; set; }
        bool AccessGranted { get; set; }
        XGroupCharacteristics Characteristics { get; }
        /// <summary>
        /// Key material for the group. Real* and the plain pair are kept separately, and both are
        /// settable.
        /// </summary>
        byte[] RealIV { get; set; }
        byte[] RealKey { get; set; }
        byte[] IV { get; set; }
        byte[] Key { get; set; }
        /// <summary>
        /// Settable for groups where PasswordRequired is true.
        /// </summary>
        string Password { get; set; }
    }
}
