/*
 * A dialog that lists the text content of taskbar notifications. The constructor builds and
 * localizes the controls, Fill adds one list row per notification, and the close button closes the
 * window.
 */
namespace ZalreTix.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Com.EltaNex.Common.Localization;
    using CustomUIControls;
    using ZalreTix.Client.Windows;
    using Com.EltaNex.UI;

    public partial class NotificationsListForm : FlashableWindow
    {
        public NotificationsListForm()
        {
            this.InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            Icon = ImageHelper.GetIcon("image.LogoSE");
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Items are appended without clearing, so calling Fill twice shows both batches. A null
        /// list adds nothing.
        /// </summary>
        public void Fill(List<TaskBarNotification> notifications)
        {
            if (notifications != null)
            {
                foreach (TaskBarNotification notif in notifications)
                {
                    notifList.Items.Add(notif.Content);
                }
            }
        }
    }
}
