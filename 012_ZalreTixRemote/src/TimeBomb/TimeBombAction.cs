/*
 * Has two outcomes, Close and Continue; Close is 0, so it is the default value.
 */
namespace ZalreTix.Remote.TimeBomb
{
    public enum TimeBombAction
    {
        Close = 0,
        Continue,
    }
}
