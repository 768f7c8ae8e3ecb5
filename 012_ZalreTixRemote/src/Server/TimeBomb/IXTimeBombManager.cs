/*
 * Tracks an expiry countdown: it is started, stopped and checked, and it reports the days
 * remaining, expiry and an invalid state.
 */
namespace ZalreTix.Remote.Server.TimeBomb
{
    public interface IXTimeBombManager
    {
        bool HasInvalidState { get;}
        bool HasExpired { get;}
        void StartBombing();
        int[] ExpirationsDays { get; }
        int DaysRemaining { get;}
        string ExpiresInMessage { get;}
        bool Started { get;}
        void Check();
        /// <summary>
        /// This overload also hands back a day through its out parameter.
        /// </summary>
        bool IsVersionExpiresIn(out int day, params int[] days);
        bool IsVersionExpiresIn(params int[] days);
        void SaveLastDate();
        /// <summary>
        /// This overload saves the given date, where the other takes none.
        /// </summary>
        void SaveLastDate(System.DateTime date);
        void StopBombing();
    }
}
