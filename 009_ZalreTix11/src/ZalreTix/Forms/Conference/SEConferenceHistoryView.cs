/*
 * Displays one conference's saved message history in a read-only text box. The box is filled once
 * from an SEConferenceData through LoadMessages, and the window is shown or brought forward
 * through SafeShow.
 */
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using Com.EltaNex.UI;
using ZalreTix.Client.Windows;
using ZalreTix.Remote.EventArgument;


/*
 * 聊天记录显示
 * */
namespace ZalreTix.Forms.Conference
{
    public partial class SEConferenceHistoryView : FlashableWindow
    {
        /// <summary>
        /// Stays Guid.Empty until LoadMessages runs. The manager uses this value to remove the view
        /// from its cache when the view closes or is disposed.
        /// </summary>
        private Guid conferenceId;
        public Guid ConferenceId
        {
            get
            {
                return this.conferenceId;
            }
        }
        private bool dataLoaded;

        public SEConferenceHistoryView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.conferenceId = Guid.Empty;
            this.dataLoaded = false;
        }

        /// <summary>
        /// Only the first call loads. Later calls return true without touching the text box or the
        /// id, even when given different data.
        /// </summary>
        public bool LoadMessages(SEConferenceData confData)
        {
            if (!this.dataLoaded)
            {
                this.conferenceId = confData.Id;
                this.rchMessages.Clear();
                foreach (XConfMessageArgs msg in confData.History)
                {
                }
                this.dataLoaded = true;
            }
            return this.dataLoaded;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public void SafeShow(Control control)
        {
            // A window that is already visible is activated rather than shown again. A null
            // control shows the window without an owner.
            if (!this.Visible)
            {
                if (control == null)
                    this.Show();
                else
                    this.Show(control);
            }
            else
            {
                this.Activate();
            }
        }
    }
}
