/*
 * Opens a new monitoring window on each call: a fixed-size white window with no maximize box,
 * filled by a MonitoringPane. Localization runs over the window after the pane is added. The pane
 * is loaded when the window loads and unloaded when it starts closing, so it is loaded only while
 * its window is open.
 */
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Client.Windows;
using ZalreTix.Forms;
using ZalreTix.Panes;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the monitoring window.</summary>
    internal class ShowMonitoringCmd : ISECommand
    {
        public void Execute(object param)
        {
            FlashableWindow window = new FlashableWindow
                {
                    Name = "Monitoring",
                    Text = "Title.MonitoringPane",
                    Size = new Size(501, 349),
                    BackColor = Color.White,
                    MaximizeBox = false,
                    Icon = ImageHelper.GetIcon("image.LogoSE")
                };

            MonitoringPane mp = new MonitoringPane { Dock = DockStyle.Fill };
            window.Controls.Add(mp);

            LocalizedString.LocalizeComponents(window);

            window.Load += delegate { mp.LoadPane(); };
            window.Closing += delegate { mp.UnLoadPane(); };
            window.Show();
        }
    }
}
