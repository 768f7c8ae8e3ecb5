using System;

namespace Com.EltaNex.Common.ToolBox
{
    public static class StringUtilities
    {
        /// <summary>
        /// Characters Windows refuses in a file or folder name.
        /// </summary>
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// True for a string holding more than white space.
        /// </summary>
        public static bool IsValid(this String s)
        {
            return s != null && s.Trim().Length > 0;
        }

        /// <summary>
        /// The string trimmed, or an empty string for null.
        /// </summary>
        public static String Genuine(String s)
        {
            return s == null ? String.Empty : s.Trim();
        }

        /// <summary>
        /// A mapping name (class field, column or table) without surrounding white space; its case
        /// is kept, since fields are found by it through reflection.
        /// </summary>
        public static String NormalizeUI(String s)
        {
            return Genuine(s);
        }

        public static bool IsValidFileName(String s)
        {
            if (!IsValid(s) || s.IndexOfAny(InvalidNameChars) >= 0) return false;
            foreach (char c in s) if (c < ' ') return false;
            return true;
        }

        /// <summary>
        /// A name usable as one element of a path (folder, group or document name).
        /// </summary>
        public static bool IsValidPathName(String s)
        {
            return IsValidFileName(s) && s.Trim('.').Length > 0;
        }

        /// <summary>
        /// An extension such as "doc" or ".doc": letters, digits and underscores only.
        /// </summary>
        public static bool IsValidExtension(String s)
        {
            if (!IsValid(s)) return false;
            String e = s.StartsWith(".") ? s.Substring(1) : s;
            if (e.Length == 0) return false;
            foreach (char c in e) if (!Char.IsLetterOrDigit(c) && c != '_') return false;
            return true;
        }
    }
}
