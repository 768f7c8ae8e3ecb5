/*
 * Parameterless exception with no message or extra data; [Serializable] lets it be serialized.
 */
using System;

namespace ZalreTix.Remote.TimeBomb
{
    [Serializable]
    public class InstallationDateNotFound : Exception
    {
        public InstallationDateNotFound()
        {
        }
    }
}
