/*
 * Exposes only the latest update information, as a read-only property.
 */
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    public interface IXUpdateService
    {
        XUpdateInfo LastUpdateInfo { get;}
    }
}
