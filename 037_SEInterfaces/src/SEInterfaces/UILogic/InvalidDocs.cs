/*
 * Holds two strings describing conflicting and incomplete documents. Null or empty arguments leave
 * the field at string.Empty, so neither property returns null.
 */
using System;

namespace SEInterfaces.UILogic
{
    [Serializable]
    public class InvalidDocs
    {
        private readonly string conflicts = string.Empty;
        private readonly string incompletes = string.Empty;

        public string Conflicts
        {
            get { return conflicts; }
        }

        public InvalidDocs(string conflicts, string incompletes)
        {
            if (!string.IsNullOrEmpty(conflicts))
                this.conflicts = conflicts;
            if (!string.IsNullOrEmpty(incompletes))
                this.incompletes = incompletes;
        }

        public string Incompletes
        {
            get { return incompletes; }
        }

    }
}
