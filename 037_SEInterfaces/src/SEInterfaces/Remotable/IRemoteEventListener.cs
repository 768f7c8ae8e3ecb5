/*
 * Receives each remote file-system event type with its named argument dictionary.
 */
namespace SEInterfaces.Remotable
{
    using System.Collections.Generic;

    public interface IRemoteEventListener
    {
        void UpdateListener(RemoteFSEventType eventType, Dictionary<string, object> args);
    }
}
