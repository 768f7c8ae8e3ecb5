using System;

namespace ZalreTix.Server
{
    /// <summary>
    /// Picks the platform firewall handler once, at type load; every caller shares the single
    /// instance exposed by Instance.
    /// </summary>
    public abstract class FireWallManager
    {
        /// <summary>
        /// OS dependant
        /// </summary>
        static readonly FireWallManager fireWallManager = new WindowsFireWallManager();


        /// <summary>
        /// FireWallUnBlock event support.
        /// </summary>
        public event EventHandler FireWallUnBlock;

        public abstract bool RetryLater { get; }
        public abstract bool PassThrough { get; }
        public abstract bool IsUnBlocked { get; }
        public abstract void UnBlock(Object state);

        /// <summary>
        /// Raise the FireWallUnBlock event.
        /// </summary>
        /// <param name="args">Event arg to use when raising the event.</param>
        protected void OnFireWallUnBlock( EventArgs args)
        {
            // Raising with no subscribers is a no-op instead of a NullReferenceException.
            if (FireWallUnBlock != null)
                FireWallUnBlock(this, args);
        }


        /// <summary>
        /// Always the same object, so subscribers and state are shared by every caller.
        /// </summary>
        public static FireWallManager Instance
        {
            get { return fireWallManager; }
        }
    }
}
