using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Runtime.Remoting;

using GalleNia.EZNamespaceExtensions;
using GalleNia.EZShellExtensions20;
using System.Threading;

using ZalreTixWinExplorer.Helper.Forms;

namespace ZalreTixWinExplorer.Helper.View
{
    /// <summary>
    /// This view is display when the e-Doc Sync Extension cannot connect to the e-Doc Sync application because the e-Doc Sync application has not been started.
    /// 
    /// This view displays a button for the user to start the e-Doc Sync application.  After starting the e-Doc Sync application, it tries to connect to the e-Doc Sync application again.
    /// </summary>
    public class StartZalreTixView : NSEShellView
    {
        private static readonly SERemoteHelper remoteHelper = SERemoteHelper.Get();
        private Panel panel1;
        private Button button1;
        private Label lblMessage;

        private NSEFolder rootFolder = null;
        /// <summary>
        /// The object that contains the treeview to load.
        /// </summary>
        public NSEFolder RootFolder
        {
            get { return rootFolder; }
            set { rootFolder = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StartZalreTixView()
        {
            InitializeComponent();

            Com.EltaNex.Common.Localization.LocalizedString.LocalizeComponents(this);

            // Cleared after localization so no design-time placeholder text is ever shown.
            this.lblMessage.Text = string.Empty;
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.lblMessage = new Label();
            this.button1 = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            this.panel1.Controls.Add(this.lblMessage);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Location = new Point(45, 83);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(264, 100);
            this.panel1.TabIndex = 0;

            // lblMessage
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(115, 11);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(35, 13);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "label1";

            // button1
            this.button1.AutoSize = true;
            this.button1.Location = new Point(54, 30);
            this.button1.Name = "button1";
            this.button1.Size = new Size(157, 41);
            this.button1.TabIndex = 0;
            this.button1.Text = "Button.TryConnectZalreTix";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);

            this.Controls.Add(this.panel1);
            this.Name = "StartZalreTixView";
            this.Size = new Size(376, 267);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// When the parent's size changes, always put the box with the button in the middle of the form.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Centring only happens when the view is larger than the panel; otherwise the panel
            // keeps its last position. Example: width 376 and panel 264 give Left = (376 - 264) /
            // 2 = 56.
            if (this.Width > this.panel1.Width)
                this.panel1.Left = (this.Width - this.panel1.Width) / 2;
            if (this.Height > this.panel1.Height)
                this.panel1.Top = (this.Height - this.panel1.Height) / 2;
        }

        /// <summary>
        /// Start the e-Doc Sync application and try to connect to e-Doc Sync.
        ///
        /// If the e-Doc Sync application is installed, start it, wait for it to load and check whether we can connect.
        /// When we get connected, open the e-Doc Sync folder in a new Windows Explorer window and close this one.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            bool boolEnabled = true;

            try
            {
                // The button stays disabled through the blocking wait; the finally block enables
                // it again on every path, including failures.
                button1.Enabled = false;
                lblMessage.Text = "";

                // If no file exists at this path, the click does nothing except disable and then
                // re-enable the button.
                string sPath = SEBrowserRoot.ZalreTixPath;
                // If the e-Doc Sync application is installed, then try to connect to it.
                if (File.Exists(sPath))
                {
                    // Start the e-Doc Sync application so that the tray icon will appear in the system tray.
                    SEInterfaces.Starter.StartEDoSync(sPath, new string[] { " --systray" });

                    // Wait a period of time for the e-Doc Sync application to load.
                    Thread.Sleep(TimeSpan.FromSeconds(10));

                    // Checked only once, after the fixed ten-second wait; if the application is
                    // still loading, the user sees the not-ready message and can press the button
                    // again.
                    if (!remoteHelper.CanRemoteConnect)
                        MessageBoxHelper.ShowMessage("Message.ExplorerNotReady");
                    else
                    {
                        // Delete all items from our cache so that each TreeView item is refreshed whenever
                        // we navigate into it.
                        remoteHelper.ClearCache();

                        // Open the "Sync to my Explorer" folder in a new Windows Explorer window.
                        ProcessStartInfo oProcessStartInfo = new ProcessStartInfo("explorer.exe");
                        // The first GUID is the shell's My Computer folder; the second names the
                        // extension's folder under it, so /root and /select open and select that
                        // folder in a new window.
                        oProcessStartInfo.Arguments = " /e,/root,/select,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\::{5280EF75-6F75-431A-8FB5-CD1CF5BC46C2}";
                        Process.Start(oProcessStartInfo);

                        // Close the current tree that was used to create this form because a new pane has open though it is not inside of this explorer.
                        CloseExplorer();
                    }
                }
            }
            // We've had a case where we got this error when trying to connect:  
            // 'System.Runtime.Remoting.RemotingException' occurred in ZalreTixWinExplorer.dll
            catch (RemotingException ex)
            {
                // A RemotingException is shown in full with its stack trace, while other errors
                // show only their message.
                MessageBoxHelper.ShowError(this, ex.ToString());
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex.Message);
            }
            finally
            {
                this.lblMessage.Text = string.Empty;
                if (boolEnabled)
                    button1.Enabled = true;
            }
        }

        /// <summary>
        /// Close the Windows Explorer window that hosts this view.
        /// </summary>
        void CloseExplorer()
        {
            // GA.ROOT walks up from this view to the top-level Explorer window, which is the one
            // to close rather than just this pane.
            IntPtr ptr = Windows.WindowsHelper.GetAncestor(this.Handle, Windows.GA.ROOT);
            if (ptr != IntPtr.Zero)
            {
                // PostMessage queues WM_CLOSE rather than sending it, so this click handler
                // returns before the hosting window starts to close.
                Windows.WindowsHelper.PostMessage(ptr, (uint)Windows.WindowsHelper.WM.WM_CLOSE, 0, 0);
            }
        }
    }
}
