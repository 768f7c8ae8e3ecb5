/*
 * Lists the kinds a conference can be: normal, join asked, leave asked, or broadcast.
 */
namespace Com.EltaNex.Applications
{
    public enum ConferenceType
    {
        Normal, JoinAsked, LeaveAsked, Broadcast
    }
}
