using System;

namespace ZalreTixWinExplorer
{
    /// <summary>
    /// An action the user asked in the explorer that was refused or failed; its message is shown
    /// to the user.
    /// </summary>
    public class ExplorerException : Exception
    {
        public ExplorerException(string message)
            : base(message)
        {
        }

        public ExplorerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
