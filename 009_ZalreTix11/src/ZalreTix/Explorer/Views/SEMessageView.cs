/*
 * Displays a plain text message, taken from the item properties' ObjectState, in a bold label and
 * replaces it on each UpdateView call.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client;
using ZalreTix.Client.PM;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Common;
using ZalreTix.Client.UIAdapters.WinForms;

namespace ZalreTix.Explorer.Views
{
    public class SEMessageView : SEItemView
    {
        private Label label1;
        private IContainer components = null;

        public SEMessageView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
        }

        /// <summary>
        /// Null when ObjectState is not a string, so any other state object falls through to the
        /// empty-text branch of UpdateView.
        /// </summary>
        private string Message
        {
            get
            {
                return this.Properties.ObjectState as string;
            }
        }

        public override void UpdateView(bool force)
        {
            // Null and empty messages both clear the label, so the designer's placeholder text is
            // replaced on the first update.
            if (!string.IsNullOrEmpty(Message))
                this.label1.Text = Message;
            else
                this.label1.Text = string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Verdana", 8F, FontStyle.Bold);
            this.label1.Location = new Point(78, 137);
            this.label1.Name = "label1";
            this.label1.Size = new Size(97, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Message view";
            // 
            // SEMessageView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.Controls.Add(this.label1);
            this.Name = "SEMessageView";
            this.Size = new Size(311, 310);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
