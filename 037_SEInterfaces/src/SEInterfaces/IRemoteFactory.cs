/*
 * Declares the contract a client reaches on the server through a proxy: UI logic objects, remote
 * services, a Ping call and Write/WriteLine calls. It also declares a separate IRemoteUICommand
 * contract with a single StopUI call.
 */
using SEInterfaces.UILogic;
using SEInterfaces.Remotable;

namespace SEInterfaces
{
    /// <summary>
    /// ClientFactory.RemoteFactory hands out proxies of this interface, so every property read and
    /// method call on it runs as a remote call to the server.
    /// </summary>
    public interface IRemoteFactory
    {
        IRightLogic RightLogic { get; }
        void Ping();
        IDocumentLogic DocumentUILogic { get; }
        IFolderLogic FolderUILogic { get; }
        IGroupLogic GroupUILogic { get; }

        IRemotePeerService PeerService { get; }
        IRemoteGroupService GroupService { get; }
        IRemoteFolderService FolderService{ get;}
        IRemoteDocumentService DocumentService { get;}
        IRemotePermissionManager PermissionService { get; }
        IRemoteGlobalService GlobalService { get; }
        void Write(string message, params object[] args);
        void WriteLine(string message, params object[] args);
    }

    public interface IRemoteUICommand
    {
        void StopUI();
    }
}
