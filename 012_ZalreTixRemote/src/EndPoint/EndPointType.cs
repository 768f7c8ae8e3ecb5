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
	}
}
