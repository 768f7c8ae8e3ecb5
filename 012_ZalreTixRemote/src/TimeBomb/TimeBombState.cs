/*
 * Lists the expiry states. Unset is 0 and the default, and the values count up from it, so
 * Authorized is 5.
 */
namespace ZalreTix.Remote.TimeBomb
{
    public enum TimeBombState
    {
        Unset = 0,
        InvalidateState,
        VersionExpired,
        VersionExpiresIn,
        /// <summary>
        /// The server's states (017 TimeBomb).
        /// </summary>
        NotStarted,
        Authorized,
        Expired,
        PermissionDenied,
    }
}
