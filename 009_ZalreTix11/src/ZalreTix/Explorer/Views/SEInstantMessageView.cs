/*
 * Shows the text of a PM message attached to the current item node in a white label, with a back
 * button that returns the view loader to the previous view. The constructor builds, localizes and
 * decorates the controls. UpdateView then reads the message through the Message property on each
 * call.
 */
using System;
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
    public class SEInstantMessageView : SEItemView
    {
        private Label msgContent;
        private Button btnBack;
        private IContainer components = null;

        public SEInstantMessageView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(btnBack, ZalteVanImageIndex.Back, ContentAlignment.MiddleLeft);
        }

        /// <summary>
        /// Resolves Properties.ItemNode.PMObject as a PMMessage, giving null when Properties or its
        /// item node is null or the object is some other type.
        /// </summary>
        private PMMessage Message
        {
            get
            {
                if (Properties != null && Properties.ItemNode != null)
                {
                    return Properties.ItemNode.PMObject as PMMessage;
                }
                return null;
            }
        }

        public override void UpdateView(bool force)
        {
            if (Message != null)
            {
                msgContent.Text = Message.Content;
            }
            else
            {
                // Clearing the text stops the designer placeholder or an earlier message from
                // staying on screen when no message is attached.
                msgContent.Text = string.Empty;
            }
        }

        public override void UnLoadView()
        {
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            ViewLoader.Loader.MoveToPreviousView();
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
            this.msgContent = new Label();
            this.btnBack = new Button();
            this.SuspendLayout();
            // 
            // msgContent
            // 
            this.msgContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.msgContent.BackColor = Color.White;
            this.msgContent.Location = new Point(12, 9);
            this.msgContent.Name = "msgContent";
            this.msgContent.Size = new Size(368, 345);
            this.msgContent.TabIndex = 1;
            this.msgContent.Text = "Content";
            // 
            // btnBack
            // 
            this.btnBack.Anchor = AnchorStyles.Bottom;
            this.btnBack.Location = new Point(161, 364);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(75, 23);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "Button.Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Visible = false;
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            // 
            // SEInstantMessageView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.msgContent);
            this.Name = "SEInstantMessageView";
            this.Size = new Size(396, 390);
            this.ResumeLayout(false);
        }
    }
}
