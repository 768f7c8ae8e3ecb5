// Stand-in for OpenOffice's cli_cppuhelper: Bootstrap.bootstrap() "connects" to a plain in-process
// stand-in of the Writer host (not OpenOffice itself), one per process as the real office is.
// It serves the Desktop and the DispatchHelper. A document is the text of its file, one paragraph
// a line. ".uno:CompareDocuments" takes the lines of the given file missing from the frame's
// document into it (the compared changes, accepted) and reports the change to modify listeners;
// storeAsURL writes the text. Closing a frame (the user closing the window) tells the frame's
// close listeners, then closes its document, whose close listeners are told in turn.
using System.Collections.Generic;
using System.IO;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;
using unoidl.com.sun.star.util;

namespace uno.util
{
    public class Bootstrap
    {
        static readonly WriterOffice office = new WriterOffice();

        public static XComponentContext bootstrap()
        {
            return office;
        }
    }

    class WriterOffice : XComponentContext, XMultiComponentFactory, XMultiServiceFactory
    {
        readonly WriterDesktop desktop = new WriterDesktop();

        public XMultiComponentFactory getServiceManager()
        {
            return this;
        }

        public XInterface createInstance(string aServiceSpecifier)
        {
            if (aServiceSpecifier == "com.sun.star.frame.Desktop")
                return desktop;
            if (aServiceSpecifier == "com.sun.star.frame.DispatchHelper")
                return new WriterDispatchHelper();
            return null;
        }
    }

    class WriterDesktop : XDesktop, XComponentLoader
    {
        internal WriterFrame Current;

        public XFrame getCurrentFrame()
        {
            return Current;
        }

        public XComponent loadComponentFromURL(string URL, string TargetFrameName, int SearchFlags, PropertyValue[] Arguments)
        {
            var document = new WriterDocument(URL);
            Current = new WriterFrame(this, document);
            return document;
        }
    }

    class WriterDispatchHelper : XDispatchHelper
    {
        public Any executeDispatch(XDispatchProvider DispatchProvider, string URL, string TargetFrameName,
            int SearchFlags, PropertyValue[] Arguments)
        {
            var frame = DispatchProvider as WriterFrame;
            if (frame != null && URL == ".uno:CompareDocuments")
            {
                foreach (PropertyValue argument in Arguments)
                    if (argument != null && argument.Name == "URL")
                        frame.Document.Compare((string)argument.Value.Value);
            }
            return new Any(null);
        }
    }

    abstract class Closeable : XCloseable
    {
        readonly List<XCloseListener> closeListeners = new List<XCloseListener>();
        bool closed;

        public void addCloseListener(XCloseListener Listener)
        {
            closeListeners.Add(Listener);
        }

        public void close(bool DeliverOwnership)
        {
            if (closed)
                return;
            closed = true;
            var source = new EventObject(this);
            foreach (XCloseListener listener in closeListeners.ToArray())
                listener.queryClosing(source, DeliverOwnership);
            foreach (XCloseListener listener in closeListeners.ToArray())
                listener.notifyClosing(source);
            Closed();
        }

        protected abstract void Closed();
    }

    class WriterFrame : Closeable, XFrame
    {
        readonly WriterDesktop desktop;
        internal readonly WriterDocument Document;

        internal WriterFrame(WriterDesktop desktop, WriterDocument document)
        {
            this.desktop = desktop;
            Document = document;
            document.Frame = this;
        }

        protected override void Closed()
        {
            if (desktop.Current == this)
                desktop.Current = null;
            Document.close(true);
        }
    }

    class WriterDocument : Closeable, XComponent, XStorable, XModifyBroadcaster
    {
        readonly List<string> lines;
        readonly List<XModifyListener> modifyListeners = new List<XModifyListener>();
        internal WriterFrame Frame;

        internal WriterDocument(string url)
        {
            lines = new List<string>(File.ReadAllLines(ToPath(url)));
        }

        static string ToPath(string url)
        {
            const string scheme = "file:///";
            return url.StartsWith(scheme) ? url.Substring(scheme.Length) : url;
        }

        /// <summary>Each line of the other file missing here is inserted after the last line both share.</summary>
        internal void Compare(string url)
        {
            int at = 0;
            bool changed = false;
            foreach (string line in File.ReadAllLines(ToPath(url)))
            {
                int found = lines.IndexOf(line, at);
                if (found >= 0)
                    at = found + 1;
                else
                {
                    lines.Insert(at++, line);
                    changed = true;
                }
            }
            if (changed)
                foreach (XModifyListener listener in modifyListeners.ToArray())
                    listener.modified(new EventObject(this));
        }

        public void storeAsURL(string sURL, PropertyValue[] lArguments)
        {
            File.WriteAllLines(ToPath(sURL), lines);
        }

        public void addModifyListener(XModifyListener aListener)
        {
            modifyListeners.Add(aListener);
        }

        protected override void Closed()
        {
            if (Frame != null)
                Frame.close(true);
        }
    }
}
