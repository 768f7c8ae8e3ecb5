/*
 * Enumerations for a time bomb: its state, its dialog buttons with fixed unsigned values, and the
 * close-or-continue action that follows.
 */
namespace ZalreTix1_1
{
    public enum TimeBombState : int
    {
        Unset,
        InvalidateState,
        VersionExpired,
        VersionExpiresIn
    }

    public enum TimeBombButton : uint
    { 
        Ok = 0,
        Close = 1,
        Continue = 2
    }

    public enum TimeBombAction : int
    { 
        Close, Continue
    }
}
