/*
 * Event data that carries one message string, set once by the constructor and readable only
 * through a property.
 */
using System;

namespace ZalreTix.Remote
{
    [Serializable]
    public class WanRegisteringFailedArgs : EventArgs
    {
        readonly string message;

        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// The message is stored as given, with no check for null or empty text.
        /// </summary>
        public WanRegisteringFailedArgs(string message)
        {
            this.message = message;
        }
    }
}
