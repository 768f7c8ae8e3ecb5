/*
 * Drives an OpenOffice instance through the UNO bridge: it finds the runtime in the registry,
 * bootstraps a desktop, loads or merges documents and reports when a document or the application
 * frame closes. OpenOfficeListener holds the desktop and the loaded component. Open attaches a
 * ModifyListener20 and two close listeners, which call back into the listener's raise methods to
 * fire DocumentClose and ApplicationQuit. InitOpenOfficeEnvironment runs before every bootstrap
 * here, so the environment variables it sets are in place first. A listener built from a path
 * loads its file on Open, while one built by Merge already holds the loaded document.
 */
using System;
using System.Collections.Generic;
using MergerInterface;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.bridge;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.util;
using XEventListener = unoidl.com.sun.star.lang.XEventListener;
using uno;

namespace OoImp30
{
    /// <summary>
    /// Open office listener
    /// 
    /// </summary>
    internal class OpenOfficeListener : IOfficeDocumentListener, IDisposable
    {
        /// <summary>
        /// Document close event handler
        /// </summary>
        private DocumentCloseEventHandler _DocumentClose;
        /// <summary>
        /// Application quit event handler
        /// </summary>
        private ApplicationQuitEventHandler _applicationQuit;

        /// <summary>
        /// Event raised when the document close
        /// </summary>
        public event DocumentCloseEventHandler DocumentClose
        {
            // Subscriptions are kept in a private delegate field, which the internal raise methods
            // invoke.
            add
            {
                _DocumentClose += value;
            }
            remove
            {
                _DocumentClose -= value;
            }
        }

        /// <summary>
        /// Event raised when the application quits
        /// </summary>
        public event ApplicationQuitEventHandler ApplicationQuit
        {
            add
            {
                _applicationQuit += value;
            }
            remove
            {
                _applicationQuit-= value;
            }
        }

        /// <summary>
        /// Raises the application quit event
        /// </summary>
        internal void RaiseApplicationQuitEvent()
        {
            // Called from QuitApplicationHandle when the watched frame closes; with no subscribers
            // nothing happens.
            if (_applicationQuit != null)
                _applicationQuit(this, EventArgs.Empty);                
        }

        /// <summary>
        /// Raises the document close event
        /// </summary>
        /// <param name="arg"></param>
        internal void RaiseDocumentCloseEvent(DocumentCloseEventArg arg)
        {
            // Called from CloseDocumentHandle with the modified flag as it stands when the
            // document closes.
            if (_DocumentClose != null)
                _DocumentClose(this, arg);
        }

        /// <summary>
        /// Init the open office environment. This must be called before
        /// any use of Open Office
        /// </summary>
        public static void InitOpenOfficeEnvironment()
        {
            // Determine the TARGET platform.

            string registry = @"SOFTWARE\OpenOffice.org\";
            // A pointer size of 8 bytes means a 64-bit process, and then the keys are read under
            // the Wow6432Node branch.
            if (Marshal.SizeOf(typeof(IntPtr)) == 8)
                registry = @"SOFTWARE\Wow6432Node\OpenOffice.org\";
            
            string keyname = registry + @"Layers\URE\1";
            // The per-user key is tried first; the machine-wide key is read only when the user key
            // is absent.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname);
            if (key == null)
                key = Registry.LocalMachine.OpenSubKey(keyname);
            // UREINSTALLLOCATION names the runtime folder, and its bin subfolder is what gets
            // added to PATH.
            string path = key.GetValue("UREINSTALLLOCATION") as string;
            key.Close();
            path = Path.Combine(path, "bin");
            keyname = registry + @"UNO\InstallPath";
            key = Registry.CurrentUser.OpenSubKey(keyname);
            if (key == null)
                key = Registry.LocalMachine.OpenSubKey(keyname);
            // The UNO install path is the key's default value, read by passing null as the value
            // name.
            string unoPath = key.GetValue(null) as string;
            key.Close();
            // The bin folder is appended after the existing PATH, so each call adds another copy;
            // both changes apply only to this process's environment.
            string s = string.Format(@"{0};{1}",
                Environment.GetEnvironmentVariable("PATH"),
                path);
            Environment.SetEnvironmentVariable("PATH", s);
            Environment.SetEnvironmentVariable("UNO_PATH", unoPath);
        }

        /// <summary>
        /// True for instances built from a document path, so Open loads the file; the internal
        /// constructor clears it because its document is already loaded.
        /// </summary>
        private readonly bool _shouldLoadFile = true;
        /// <summary>
        /// Set by the first Open call so that later calls return at once.
        /// </summary>
        private bool _opened = false;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deskTop">Desktop reference</param>
        internal OpenOfficeListener(XDesktop deskTop, XComponent component)
        {
            // Used by Merge: the component is already loaded, so Open only attaches the listeners.
            _xComponent = component;
            _deskTop = deskTop;
            _shouldLoadFile = false;
        }

        public OpenOfficeListener()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="documentPath">Document path to open</param>
        public OpenOfficeListener(string documentPath)
        {
            #region sanity checks

            if (documentPath == null)
                throw new ArgumentNullException("documentPath", "The parameter 'documentPath' is null");
            if (!File.Exists(documentPath))
                throw new FileNotFoundException("The documentPath is not found", documentPath);

            #endregion

            _initialDocumentPath = PathConverter(Path.GetFullPath(documentPath));
            // The environment is prepared before bootstrapping; the Desktop service created from
            // the service manager is kept for Open.
            InitOpenOfficeEnvironment();
            XComponentContext xComponentContext = uno.util.Bootstrap.bootstrap();
            XMultiServiceFactory fact = (XMultiServiceFactory)xComponentContext.getServiceManager();
            XInterface obj = xComponentContext.getServiceManager();
            _deskTop = (XDesktop)fact.createInstance("com.sun.star.frame.Desktop");
            _shouldLoadFile = true;            
        }

        /// <summary>
        /// Make the folder path understood by Open Office
        /// Path must be like this : 
        /// c:\temp\version1v6.doc
        /// turn it into
        /// file:///c:/temp/version1v6.doc
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string PathConverter(string file)
        {
            if (file == null)
                throw new ArgumentNullException("file", "The 'file' parameter is null");
            file = file.Replace(@"\", @"/");
            return @"file:///" + file;
        }

        /// <summary>
        /// Open one document and merge it with the other specified copies. 
        /// This method returns a listener. The listener can be used by the caller 
        /// to track when the document actually closes and when the Open Office application
        /// quits.
        /// </summary>
        /// <param name="strOrgDoc">Path og the original document</param>
        /// <param name="arrCopies">List of its document copies</param>
        /// <returns></returns>
        public static IOfficeDocumentListener Merge(string strOrgDoc, string[] arrCopies)
        {
            #region sanity checks

            if (strOrgDoc == null)
                throw new ArgumentNullException("strOrgDoc", "The parameter 'strOrgDoc' is null");

            if (arrCopies == null)
                throw new ArgumentNullException("arrCopies", "The parameter 'arrCopies' is null");

            if (arrCopies.Length == 0)
                throw new ArgumentOutOfRangeException("arrCopies", "The number of copies must be greater than 1");

            #endregion

            // Each entry of the caller's array is validated and then overwritten in place with its
            // file URL, so the caller sees the converted values afterwards.
            for (int i = 0; i < arrCopies.Length; ++i)
            {
                #region sanity checks

                if (arrCopies[i] == null)
                    throw new NullReferenceException("File path is null");
                if (!File.Exists(arrCopies[i]))
                    throw new FileNotFoundException(string.Format("File {0} not found", arrCopies[i]), arrCopies[i]);

                #endregion
                arrCopies[i] = PathConverter(Path.GetFullPath(arrCopies[i]));
            }
            string orgFile = PathConverter(Path.GetFullPath(strOrgDoc));

            InitOpenOfficeEnvironment();
            
            XComponentContext xComponentContext = uno.util.Bootstrap.bootstrap();            
            XMultiServiceFactory fact = (XMultiServiceFactory)xComponentContext.getServiceManager();
            XInterface obj = xComponentContext.getServiceManager();
            XDesktop xdesktop = (XDesktop)fact.createInstance("com.sun.star.frame.Desktop");
            XComponentLoader xcomponentloader = (XComponentLoader)xdesktop;
            
            PropertyValue[] args = new PropertyValue[1];

            //arg 1
            args[0] = new PropertyValue();
            args[0].Name = "Hidden";
            // Hidden set to false keeps the loaded document's window visible.
            args[0].Value = new Any(false);

            // The last copy is the base document: with copies A, B, C the base is C, then B and A
            // are compared into it, then the original.
            XComponent oDoc = xcomponentloader.loadComponentFromURL(arrCopies[arrCopies.Length - 1], "_blank", 0, args);
            XDispatchHelper oDispatchHelper = (XDispatchHelper)fact.createInstance("com.sun.star.frame.DispatchHelper");
            // Runs from the second-to-last copy down to the first; with a single copy the body
            // never runs and only the original is compared.
            for (int i = arrCopies.Length - 2; i > -1;--i )
            {
                PropertyValue[] zArgs = new PropertyValue[1];
                zArgs[0] = new PropertyValue();
                zArgs[0].Name = "URL";
                zArgs[0].Value = new Any(arrCopies[i]);
                // Each comparison is dispatched to whatever frame the desktop reports as current
                // at the time of the call.
                oDispatchHelper.executeDispatch(xdesktop.getCurrentFrame(), ".uno:CompareDocuments", "", 0, zArgs);            
            }
            PropertyValue[] zFinalArgs = new PropertyValue[1];
            zFinalArgs[0] = new PropertyValue();
            zFinalArgs[0].Name = "URL";
            // The original is compared last, after every copy.
            zFinalArgs[0].Value = new Any(PathConverter(Path.GetFullPath(strOrgDoc)));

            oDispatchHelper.executeDispatch(xdesktop.getCurrentFrame(), ".uno:CompareDocuments", "", 0, zFinalArgs);
            // The merged result is written to the original document's location, with no store
            // options.
            XStorable xf = (XStorable)oDoc;
            xf.storeAsURL(orgFile, new PropertyValue[0]);
            // The returned listener wraps the already loaded document; the caller must call Open
            // to attach the close listeners.
            return new OpenOfficeListener(xdesktop, oDoc);             
        }

        #region IOfficeDocumentListener Members
        /// <summary>
        /// File URL set only by the path constructor and used when Open loads the document.
        /// </summary>
        readonly string _initialDocumentPath;

        readonly XDesktop _deskTop;
        /// <summary>
        /// Loaded document, set by the internal constructor or by Open, and closed by Dispose.
        /// </summary>
        XComponent _xComponent;

        /// <summary>
        /// Loads the document unless it is already loaded (as after a merge), then attaches the
        /// listeners that raise DocumentClose and ApplicationQuit. A second call does nothing.
        /// </summary>
        public void Open()
        {
            if (_opened)
                return;
            // A listener built from a path loads its file now, with no load arguments.
            if (_shouldLoadFile)
                _xComponent = ((XComponentLoader)_deskTop).loadComponentFromURL(_initialDocumentPath, "_blank", 0, new PropertyValue[0]);
            // With no component, no listeners are attached, yet the instance is still marked as
            // opened.
            if (_xComponent != null)
            {
                // The modify listener records edits and the close handler reads its flag when the
                // document closes; a second handler watches the desktop's current frame for
                // closing.
                ModifyListener20 modifyListener = new ModifyListener20();
                ((XModifyBroadcaster)_xComponent).addModifyListener(modifyListener);
                ((XCloseable)_xComponent).addCloseListener(new CloseDocumentHandle(modifyListener, this));
                ((XCloseable)_deskTop.getCurrentFrame()).addCloseListener(new QuitApplicationHandle(this));
            }
            _opened = true;
        }

        /// <summary>
        /// Call this method to close the document
        /// </summary>
        public void Close()
        {
            // Closing and disposing do the same thing.
            Dispose();
        }

        /// <summary>
        /// Dispose all resources held
        /// </summary>
        public void Dispose()
        {
            try
            {
                // close is called with its ownership flag set to true, and any exception from it
                // is ignored; _xComponent is not cleared, so each further call tries to close
                // again.
                if (_xComponent != null)
                    ((XCloseable)_xComponent).close(true);
            }
            catch
            { }

        }

        #endregion
    }

    /// <summary>
    /// Open office document modify listener
    /// </summary>
    internal class ModifyListener20 : XModifyListener, IStateHandle
    {
        /// <summary>
        /// Becomes true on the first modify notification and is never reset.
        /// </summary>
        private bool _isModified = false;
        /// <summary>
        /// The saved and has-been-modified flags are never assigned after initialisation, so both
        /// properties always return false.
        /// </summary>
        private readonly bool _hasBeenSaved = false;
        private readonly bool _hasBeenModified = false;

        #region com.sun.star.document.XModifyListener Members
        
        public void modified(EventObject aEvent)
        {
            _isModified = true;
        }

        public void disposing(EventObject Source)
        { }

        #endregion

        #region IStateHandle Members

        bool IStateHandle.IsSaved
        {
            get { return _hasBeenSaved; }            
        }

        bool IStateHandle.IsModified
        {
            get { return _isModified; }            
        }

        bool IStateHandle.HasBeenModified
        {
            get { return _hasBeenModified; }            
        }

        #endregion
    }

    /// <summary>
    /// Quit application event handler
    /// </summary>
    internal class QuitApplicationHandle : XCloseListener
    {
        private readonly OpenOfficeListener _listener;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listener"></param>
        public QuitApplicationHandle(OpenOfficeListener listener)
        {
            _listener = listener;
        }

        #region XCloseListener Members

        /// <summary>
        /// Nothing is thrown here, so this listener never vetoes the close.
        /// </summary>
        public void queryClosing(EventObject Source, bool GetsOwnership)
        {

        }

        public void notifyClosing(EventObject Source)
        {
            // Only a close notification whose source is a frame raises ApplicationQuit.
            if (Source.Source is XFrame && _listener != null)
                _listener.RaiseApplicationQuitEvent();
        }

        #endregion

        #region com.sun.star.lang.XEventListener Members


        public void disposing(EventObject Source)
        {
        }

        #endregion
    }

    /// <summary>
    /// Document closed event handler
    /// </summary>
    internal class CloseDocumentHandle : XCloseListener
    {
        private readonly IStateHandle _stateHandle = null;
        private readonly OpenOfficeListener _listener = null;        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stateHandle"></param>
        public CloseDocumentHandle(IStateHandle stateHandle, OpenOfficeListener listener)
        {
            _stateHandle = stateHandle;
            _listener = listener;
        }        

        #region com.sun.star.util.XCloseListener Members

        public void queryClosing(EventObject Source, bool GetsOwnership)
        {
        }

        public void notifyClosing(EventObject Source)
        {
            if (_stateHandle != null && _listener != null)
            {
                // The event carries whether the document was modified since the listeners were
                // attached, as tracked by ModifyListener20.
                _listener.RaiseDocumentCloseEvent(new DocumentCloseEventArg(_stateHandle.IsModified));
            }
        }
        #endregion

        #region com.sun.star.lang.XEventListener Members

        public void disposing(EventObject Source)
        {
        }

        #endregion
    }
}
