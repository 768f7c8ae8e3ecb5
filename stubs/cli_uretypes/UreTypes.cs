// Stand-in for OpenOffice's cli_uretypes: the UNO runtime interfaces and structs the product uses,
// with the members it calls. No behaviour here; the office stand-in lives in cli_cppuhelper.
namespace unoidl.com.sun.star.uno
{
    public interface XInterface
    {
    }

    public interface XMultiComponentFactory : XInterface
    {
    }

    public interface XComponentContext : XInterface
    {
        XMultiComponentFactory getServiceManager();
    }
}

namespace unoidl.com.sun.star.lang
{
    using unoidl.com.sun.star.uno;

    public class EventObject
    {
        public object Source;

        public EventObject(object Source)
        {
            this.Source = Source;
        }
    }

    public interface XEventListener : XInterface
    {
        void disposing(EventObject Source);
    }

    public interface XComponent : XInterface
    {
    }

    public interface XMultiServiceFactory : XInterface
    {
        XInterface createInstance(string aServiceSpecifier);
    }
}

namespace unoidl.com.sun.star.beans
{
    public class PropertyValue
    {
        public string Name;
        public global::uno.Any Value;
    }
}

namespace unoidl.com.sun.star.bridge
{
    // The product imports this namespace and uses none of its types.
    public interface XUnoUrlResolver : unoidl.com.sun.star.uno.XInterface
    {
    }
}
