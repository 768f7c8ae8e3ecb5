using System;
using System.Runtime.Serialization;

namespace ZalreTix.Server
{
    /// <summary>
    /// The password given for the profile's database is not the one it was created with.
    /// </summary>
    [Serializable]
    public class WrongPassword : Exception
    {
        public WrongPassword() : base("Wrong password") { }

        protected WrongPassword(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A client called a service before the server reached a state that serves clients (it reaches the
    /// client: deserialized there).
    /// </summary>
    [Serializable]
    public class RemoteAccessNoReady : Exception
    {
        public RemoteAccessNoReady() : base("The server is not ready for remote access") { }

        protected RemoteAccessNoReady(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
