/*
 * Gives remote callers wrapped access to named initializable objects. It also writes a caller's
 * edited values back into the server-side object with the same name and then saves it.
 */
namespace ZalreTix.Server
{
    using Com.EltaNex.Common.Configuration;
    using Com.EltaNex.Common.ToolBox;
    using ZalreTix.Remote.Server;

    class XInitializer : System.MarshalByRefObject, IXInitializer
    {
        public override System.Object InitializeLifetimeService()
        {
            // A null lifetime service means remoting never expires this object, so remote
            // references to it stay usable.
            return null;
        }

        public IXInitializable GetIInitializable(System.String key)
        {
            IInitializable init = Initializer.GetIInitializable(key);
            // An unknown key yields null rather than an empty wrapper.
            return init == null ? null : new XInitializable(init);
        }

        public void SaveState(IXInitializable initializable)
        {
            Assert.IsValid(initializable);
            System.Collections.Generic.List<string> keys = initializable.GetPropertyKeys();
            IInitializable init = Initializer.GetIInitializable(initializable.Name);
            foreach (string key in keys)
            {
                // Only keys the server-side object marks persistent take the caller's values;
                // other keys keep their server values.
                if (init.IsPersistent(key))
                    init.SetValue(key, initializable.GetValue(key));
            }
            Initializer.SaveState(init);
        }
    }
}
