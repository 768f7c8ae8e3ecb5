/*
 * Shows a single notification list window over the notification logger, creating it on first use
 * and reusing it until it closes. The static form reference is created under a double-checked
 * lock. The Closed handler clears it under the same lock, so the next call builds a new form. Each
 * call shows the form, restores it if minimized and brings it to the front. Errors go only to
 * Trace.
 */
using System;
using System.Diagnostics;
using ZalreTix.Common;
using Com.EltaNex.Logger;
using ZalreTix1_1.UI;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the notification list window.</summary>
    internal class ShowNotifListCmd : Client.Commands.ISECommand
    {
        private static NotificationLoggerForm nlf;

        public void Execute(object param)
        {
            try
            {
                if (nlf == null)
                {
                    lock (typeof(ShowNotifListCmd))
                    {
                        if (nlf == null)
                        {
                            nlf = new NotificationLoggerForm(NotificationLogger.GetLogger());
                            nlf.Closed += nlf_Closed;
                        }
                    }
                }

                nlf.Show();

                if (nlf.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                    nlf.WindowState = System.Windows.Forms.FormWindowState.Normal;

                nlf.BringToFront();
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> " + e);
            }
        }

        private static void nlf_Closed(object sender, EventArgs e)
        {
            try
            {
                lock (typeof(ShowNotifListCmd))
                {
                    nlf = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("!> " + ex);
            }
        }
    }
}
