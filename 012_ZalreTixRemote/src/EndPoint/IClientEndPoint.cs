using ZalreTix.Remote.Utils;
using ZalreTix.Remote.Server;

namespace ZalreTix.Remote.EndPoint
{
	/// <summary>

    /// Client end point.
	/// </summary>
	public interface IClientEndPoint
    {
		/// <summary>
		/// Connects the specified url.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns></returns>
		RemoteServer Connect(string url);
	}
}
