// Stand-in for OpenOffice's cli_oootypes: the office interfaces the product uses, with the members
// it calls. No behaviour here; the office stand-in lives in cli_cppuhelper. XFrame also offers
// XDispatchProvider here, as the product hands the desktop's frame to executeDispatch.
namespace unoidl.com.sun.star.frame
{
    using unoidl.com.sun.star.beans;
    using unoidl.com.sun.star.lang;
    using unoidl.com.sun.star.uno;

    public interface XDispatchProvider : XInterface
    {
    }

    public interface XFrame : XComponent, XDispatchProvider
    {
    }

    public interface XDesktop : XInterface
    {
        XFrame getCurrentFrame();
    }

    public interface XComponentLoader : XInterface
    {
        XComponent loadComponentFromURL(string URL, string TargetFrameName, int SearchFlags, PropertyValue[] Arguments);
    }

    public interface XDispatchHelper : XInterface
    {
        global::uno.Any executeDispatch(XDispatchProvider DispatchProvider, string URL, string TargetFrameName,
            int SearchFlags, PropertyValue[] Arguments);
    }

    public interface XStorable : XInterface
    {
        void storeAsURL(string sURL, PropertyValue[] lArguments);
    }
}

namespace unoidl.com.sun.star.util
{
    using unoidl.com.sun.star.lang;
    using unoidl.com.sun.star.uno;

    public interface XCloseListener : XEventListener
    {
        void queryClosing(EventObject Source, bool GetsOwnership);
        void notifyClosing(EventObject Source);
    }

    public interface XCloseBroadcaster : XInterface
    {
        void addCloseListener(XCloseListener Listener);
    }

    public interface XCloseable : XCloseBroadcaster
    {
        void close(bool DeliverOwnership);
    }

    public interface XModifyListener : XEventListener
    {
        void modified(EventObject aEvent);
    }

    public interface XModifyBroadcaster : XInterface
    {
        void addModifyListener(XModifyListener aListener);
    }
}
