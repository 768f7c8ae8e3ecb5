/*
 * Shows a saved conference's messages in a read-only window, letting each message draw itself into
 * the rich text box relative to the local peer. The first LoadMessages call fixes which conference
 * the form shows, and SafeShow either opens the form or brings an already visible one to the
 * front.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace Com.EltaNex.Applications.SEConference
{
    public partial class SEConferenceHistoryView : Form
    {
        Guid conferenceId;
        bool dataLoaded;

        public Guid ConferenceId
        {
            get { return conferenceId; }
        }

        public SEConferenceHistoryView()
        {
            InitializeComponent();

            LocalizedString.LocalizeComponents(this);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");

            this.conferenceId = Guid.Empty;
            this.dataLoaded = false;
        }

        /// <summary>
        /// Loads only once: later calls change nothing, even with other data, and return true.
        /// </summary>
        public bool LoadMessages(SEConferenceData confData)
        {
            if (!dataLoaded)
            {
                this.conferenceId = confData.Id;
                this.rchMessages.Clear();
                foreach (Common.CalneDex.SEConference.SEConfMessage msg in confData.History)
                {
                    msg.Show(this.rchMessages, confData.LocalPeer);
                }
                this.dataLoaded = true;
            }
            return this.dataLoaded;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When hidden, the form is shown with control as its owner if one is given; when already
        /// visible, it is only activated.
        /// </summary>
        public void SafeShow(Control control)
        {
            if (!this.Visible)
            {
                if (control == null)
                    base.Show();
                else
                    base.Show(control);
            }
            else
            {
                base.Activate();
            }
        }     
    }
}
