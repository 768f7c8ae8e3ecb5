/*
 * Exposes only whether remote search is enabled for the client.
 */
namespace SEInterfaces.Remotable
{
    public interface IRemoteSearchClient
    {
        bool Enabled { get; }
    }
}
