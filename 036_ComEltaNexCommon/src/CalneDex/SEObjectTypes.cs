using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces;

namespace Com.EltaNex.Common.CalneDex
{
    public enum SEObjectTypes
    {
        /// <summary>
        /// Unknown sits at -1, outside the 0-based codes below.
        /// </summary>
        Unknown = -1,

        Peer = 0,
        Group = 1,
        Folder = 2,
        Document = 3,

        // Release VS Possession
        Release = 4,

        // names the server uses
        FOLDER = Folder,
        DOCUMENT = Document,
        // names 043's permission forms use
        Directory = Folder,
        AFFolder = Folder,
        AFDocument = Document,
    }
}

namespace Com.EltaNex.Common.CalneDex
{
    /// <summary>
    /// The type codes the folder service keeps in its id lists ("Folder", "Docume": six
    /// characters, as the UI and the permission manager write them).
    /// </summary>
    public static class SEObjectTypeNames
    {
        public const string Folder = "Folder";
        public const string Document = "Docume";
    }
}
