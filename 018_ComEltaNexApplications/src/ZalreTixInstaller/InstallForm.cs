using System.Windows.Forms;

namespace ZalreTixInstaller
{
    /// <summary>
    /// The installer's progress window.
    /// </summary>
    public class InstallForm : Form
    {
        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        public void SecuredClose()
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)this.Close);
            else
                this.Close();
        }
    }
}
