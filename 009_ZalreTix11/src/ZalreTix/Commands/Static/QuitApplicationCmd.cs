/*
 * Closes the SESrv main instance, doing nothing if there is none or it is disposed. Off the UI
 * thread it queues Close with BeginInvoke and returns without waiting.
 */
using System.Windows.Forms;
using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to quit the application.</summary>
    internal class QuitApplicationCmd : ISECommand
    {
        public void Execute(object param)
        {
            if (SESrv.Instance == null || SESrv.Instance.IsDisposed) return;

            if (SESrv.Instance.InvokeRequired)
                SESrv.Instance.BeginInvoke((MethodInvoker)(() => SESrv.Instance.Close()));
            else
                SESrv.Instance.Close();
        }
    }
}
