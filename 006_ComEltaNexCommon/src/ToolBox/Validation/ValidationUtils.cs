using System;
using System.Text.RegularExpressions;

namespace Com.EltaNex.Common.ToolBox.Validation
{
    /// <summary>
    /// Checks of values typed or received (e-mail of a certified peer).
    /// </summary>
    public static class ValidationUtils
    {
        private static readonly Regex m_email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsValidEmailAddress(string address)
        {
            return !String.IsNullOrEmpty(address) && m_email.IsMatch(address);
        }
    }
}
