using System;

namespace ZalreTix.Remote.EndPoint
{
    using ZalreTix.Remote.Server;

	/// <summary>
	/// Server end point.
	/// </summary>
	public interface IServerEndPoint
    {
		/// <summary>
		/// Publishes the specified server.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="url">The URL.</param>
		void Publish(RemoteServer server, string url);

		/// <summary>
        /// Publish the specified server at the specified uri.
		/// </summary>
        /// <param name="server"></param>
        /// <param name="url"></param>
		void Publish(MarshalByRefObject server, string url);
        
        /// <summary>
        /// Unpublish the specified server.
        /// </summary>
        /// <param name="server"></param>
        void UnPublish(RemoteServer server);
     }
}
