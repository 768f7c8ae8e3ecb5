using System;

namespace ZalreTix.Remote.EndPoint
{
	/// <summary>
    /// Type of communication protocols.
	/// </summary>
	public enum EndPointType 
    {
        /// <summary>
        /// Inter Processus Communication.
        /// </summary>
		Ipc,
        /// <summary>
        /// .NET Remoting over IPC (the server's name for Ipc).
        /// </summary>
        Remoting = Ipc,
        /// <summary>
        /// Named pipes (the client's name for Ipc: .NET's IPC channel is a named pipe).
        /// </summary>
        NamedPipesEndPoint = Ipc,
	}
}
