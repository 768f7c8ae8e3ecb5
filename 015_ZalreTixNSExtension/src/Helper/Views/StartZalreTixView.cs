/*
 * Shows a shell view whose button restarts the ZalreTix connection through the ExplorerSrv
 * singleton, then reacts to the outcome. The constructor subscribes to the singleton's Registered
 * and RegistrationFailed events, and Dispose removes those handlers. On success the button is
 * disabled and, if RootFolder was set, that folder is refreshed and browsed. On failure the button
 * is re-enabled and an error box is shown once per click. The static failed flag guards that box,
 * and it is shared by every instance of the view.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension.Helper.Views
{
	/// <summary>
	/// Vue proposant de lancer la connexion à ZalreTix
	/// </summary>
	public partial class StartZalreTixView : NSEShellView
	{
        public StartZalreTixView()
        {
            InitializeComponent();
            // Localisation
            LocalizedString.LocalizeComponents(this);
            // Clean label
            lblMessage.Text = string.Empty;
            // Register catch the result of the connection
            try
            {
                // The singleton's events hold references to this view until Dispose unsubscribes,
                // so both handlers must be removed there in the same pairing.
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.Registered += Instance_Registered;
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.RegistrationFailed += Instance_RegistrationFailed;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        /// <summary>
        /// Unregister the connection events before disposing the view
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.Registered -= Instance_Registered;
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.RegistrationFailed -= Instance_RegistrationFailed;
            }
            catch (Exception ex) { NLogger.Log(ex); }
            base.Dispose(disposing);
        }

        // If we are in the rootFolder we retry the root folder
        private NSEFolder rootFolder = null;
        /// <summary>
        /// When this is left null, a successful registration only disables the button; nothing is
        /// refreshed.
        /// </summary>
        public NSEFolder RootFolder
        {
            get { return rootFolder; }
            set { rootFolder = value; }
        }


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// On centre le panneau
			if (this.Width > panel1.Width)
				panel1.Left = (this.Width - panel1.Width) / 2;
			// Each axis is centred only when the view is larger than the panel. For a
			// 376-pixel-wide view and a 264-pixel panel, Left becomes 56; a smaller view leaves
			// the panel where it was.
			if (this.Height > panel1.Height)
				panel1.Top = (this.Height - panel1.Height) / 2;
		}

        /// <summary>
        /// Initiate the connection
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            try
            {
                // Initialize the indicator result at false
                System.Threading.Interlocked.Exchange(ref failed, 0);
                // Resetting failed to 0 lets the next RegistrationFailed show its error box again
                // for this attempt.
                System.Threading.Interlocked.Exchange(ref success, 0);
                button1.Enabled = false;
                // Restart the connection
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.Stop();
                // Stop runs before Start so any existing connection is torn down before a new
                // registration is attempted.
                ZalreTix.NSExtension.Helper.Cache.ExplorerSrv.Instance.Start();
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                ZalreTix.NSExtension.Helper.NLogger.Log("PRIRORO_START", ex);
                MessageBoxHelper.ShowError(this,ex.ToString());
            }
            catch (Exception ex)
            {
                ZalreTix.NSExtension.Helper.NLogger.Log("PRIRORO_START", ex);
                MessageBoxHelper.ShowError(this, ex.Message);
            }
            finally
            {
                // This runs even on success; a later Registered event posts a separate disable of
                // the button.
                lblMessage.Text = String.Empty;
                button1.Enabled = true;
            }
        }

        /// <summary>
        /// Connection established
        /// </summary>
        private void Instance_Registered(object sender, EventArgs e)
        {
            MethodInvoker method = new MethodInvoker(() =>
            {
                button1.Enabled = false;
            });
            // BeginInvoke posts the change to the UI thread without waiting, so the event source
            // is not blocked.
            if (InvokeRequired) BeginInvoke(method);
            else method();
            // The folder refresh runs on whichever thread raised the event, not through the
            // invoker.
            if (rootFolder != null)
            {
                rootFolder.NotifyUpdated();
                rootFolder.RefreshView();
                rootFolder.BrowseToChild(rootFolder);
            }
        }
        /// <summary>
        /// Retry the handle of this view on the ui thread
        /// </summary>
        public IntPtr SafeHandle
        {
            get
            {
                IntPtr hwd = IntPtr.Zero;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    hwd = Handle;
                });
                // Invoke is used rather than BeginInvoke because the handle has to be read before
                // the getter returns.
                if (InvokeRequired) Invoke(method);
                else method();
                return hwd;
            }
        }

        // Connection result indicators
        static int failed = 0;
        static int success = 0;
        /// <summary>
        /// Connection failed
        /// </summary>
        private void Instance_RegistrationFailed(object sender, EventArgs e)
        {
            MethodInvoker method = new MethodInvoker(() =>
            {
                button1.Enabled = true;
            });
            if (InvokeRequired) BeginInvoke(method);
            else method();
            // Only the caller that moves failed from 0 to 1 shows the box, so repeated failures
            // after one click produce a single message.
            if (Interlocked.CompareExchange(ref failed, 1, 0) == 0)
                MessageBoxHelper.ShowError("Error.BrowserConnectZalreTix");
        }
    }
}
