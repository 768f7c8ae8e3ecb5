using System;

namespace ZalreTix.Server
{
    /// <summary>
    /// The password given for the profile's database is not the one it was created with.
    /// </summary>
    [Serializable]
    public class WrongPassword : Exception
    {
        public WrongPassword() : base("Wrong password") { }
    }

    /// <summary>
    /// A client called a service before the server reached a state that serves clients.
    /// </summary>
    [Serializable]
    public class RemoteAccessNoReady : Exception
    {
        public RemoteAccessNoReady() : base("The server is not ready for remote access") { }
    }
}
