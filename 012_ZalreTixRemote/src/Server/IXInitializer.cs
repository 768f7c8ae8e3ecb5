/*
 * Looks up a settings node by key and persists a node's state when SaveState is called.
 */
namespace ZalreTix.Remote.Server
{
    public interface IXInitializer
    {
        IXInitializable GetIInitializable(string key);
        void SaveState(IXInitializable initializable);
    }
}
