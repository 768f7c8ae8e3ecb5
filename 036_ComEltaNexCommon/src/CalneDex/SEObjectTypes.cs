using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces;

namespace Com.EltaNex.Common.CalneDex
{
    public enum SEObjectTypes
    {
        Unknown = -1,

        Peer = 0,
        Group = 1,
        Folder = 2,
        Document = 3,

        // Release VS Possession
        Release = 4,
    }
}
