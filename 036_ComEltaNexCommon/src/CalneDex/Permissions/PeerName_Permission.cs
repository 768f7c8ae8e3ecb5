/*
 * Pairs a peer name with its Permission for the manager's group queries.
 */
namespace Com.EltaNex.Common.CalneDex.Permissions
{
    public struct PeerName_Permission
    {
        public string Name;
        public Permission Perm;
    }
}
