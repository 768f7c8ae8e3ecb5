/*
 * Shows a small flashing notice with a message, an information icon and two clickable images: one
 * opens a buying page, the other a page with more information, and either click then closes the
 * form. The private constructor loads the images and icon; the public one adds the message text
 * and starts the flash. Hover and leave handlers give both images link-like feedback, and a single
 * click handler tells them apart by sender.
 */
namespace ZalreTix1_1.UI.TODO
{
    using Com.EltaNex.Common.Localization;
    using Com.EltaNex.Common.ToolBox;
    using Com.EltaNex.UI;
    using CustomUIControls;
    using SEInterfaces.MsgBox;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class BuyMoreInfoForm : SkinnableForm
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblMessage;
        private PictureBox pictBuyIt;
        private PictureBox pictMoreInfo;
        private PictureBox pictureIcon;

        /// <summary>
        /// The image keys first pass through LocalizedString.Get, so the bitmap shown on each image
        /// can differ by language.
        /// </summary>
        private BuyMoreInfoForm()
        {
            this.InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.pictBuyIt.Image = ImageHelper.GetBitmap(LocalizedString.Get("image.Buy"));
            this.pictMoreInfo.Image = ImageHelper.GetBitmap(LocalizedString.Get("image.MoreInfo"));
            Icon icon = SystemIcons.Information;
            this.pictureIcon.Image = icon.ToBitmap();
        }

        /// <summary>
        /// Only way to build the form from outside. Chaining to the private constructor sets the
        /// images before the message and the flash.
        /// </summary>
        public BuyMoreInfoForm(string message) : this()
        {
            this.lblMessage.Text = message;
            base.StartFlash();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictMoreInfo = new PictureBox();
            this.pictBuyIt = new PictureBox();
            this.lblMessage = new Label();
            this.pictureIcon = new PictureBox();
            ((ISupportInitialize) this.pictMoreInfo).BeginInit();
            ((ISupportInitialize) this.pictBuyIt).BeginInit();
            ((ISupportInitialize) this.pictureIcon).BeginInit();
            ((ISupportInitialize) this).BeginInit();
            base.SuspendLayout();
            this.pictMoreInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictMoreInfo.Location = new Point(0x9a, 0x86);
            this.pictMoreInfo.Name = "pictMoreInfo";
            this.pictMoreInfo.Size = new Size(0xb7, 0x19);
            this.pictMoreInfo.TabIndex = 12;
            this.pictMoreInfo.TabStop = false;
            this.pictMoreInfo.MouseLeave += new EventHandler(this.pict_Leave);
            this.pictMoreInfo.Click += new EventHandler(this.pict_Click);
            this.pictMoreInfo.MouseHover += new EventHandler(this.pict_Hover);
            this.pictBuyIt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictBuyIt.Location = new Point(0x27, 0x86);
            this.pictBuyIt.Name = "pictBuyIt";
            this.pictBuyIt.Size = new Size(0x6a, 0x19);
            this.pictBuyIt.TabIndex = 11;
            this.pictBuyIt.TabStop = false;
            this.pictBuyIt.MouseLeave += new EventHandler(this.pict_Leave);
            this.pictBuyIt.Click += new EventHandler(this.pict_Click);
            this.pictBuyIt.MouseHover += new EventHandler(this.pict_Hover);
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(0x37, 0x33);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(0x23, 13);
            this.lblMessage.TabIndex = 14;
            this.lblMessage.Text = "label1";
            this.pictureIcon.Location = new Point(7, 0x29);
            this.pictureIcon.Name = "pictureIcon";
            this.pictureIcon.Size = new Size(0x20, 0x20);
            this.pictureIcon.TabIndex = 13;
            this.pictureIcon.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x15d, 0xa6);
            base.Controls.Add(this.lblMessage);
            base.Controls.Add(this.pictureIcon);
            base.Controls.Add(this.pictMoreInfo);
            base.Controls.Add(this.pictBuyIt);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "BuyMoreInfoForm";
            base.SystrayBox = false;
            this.Text = "BuyMoreInfoForm";
            base.Controls.SetChildIndex(this.pictBuyIt, 0);
            base.Controls.SetChildIndex(this.pictMoreInfo, 0);
            base.Controls.SetChildIndex(this.pictureIcon, 0);
            base.Controls.SetChildIndex(this.lblMessage, 0);
            ((ISupportInitialize) this.pictMoreInfo).EndInit();
            ((ISupportInitialize) this.pictBuyIt).EndInit();
            ((ISupportInitialize) this.pictureIcon).EndInit();
            ((ISupportInitialize) this).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Shared by both images. The wait cursor covers the page opening, and any exception is
        /// shown as an error box. The finally block restores the cursor and closes the form whether
        /// or not the page opened.
        /// </summary>
        private void pict_Click(object sender, EventArgs e)
        {
            Cursor defaultCursor = base.Cursor;
            try
            {
                base.Cursor = Cursors.WaitCursor;
                if (sender == this.pictBuyIt)
                {
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.BuyLicenceOffice);
                }
                else if (sender == this.pictMoreInfo)
                {
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.MoreInfosLicenceOffice);
                }
            }
            catch (Exception exception)
            {
                MessageBoxHelper.Get().ShowError(base.Handle, exception.Message, new string[0]);
            }
            finally
            {
                base.Cursor = defaultCursor;
                base.Close();
            }
        }

        /// <summary>
        /// Paired with pict_Leave. Hover sets a hand cursor for the whole form and a border on the
        /// hovered image; leave restores the arrow and removes the border.
        /// </summary>
        private void pict_Hover(object sender, EventArgs e)
        {
            base.Cursor = Cursors.Hand;
            PictureBox box = sender as PictureBox;
            if (box != null)
            {
                box.BorderStyle = BorderStyle.FixedSingle;
            }
        }

        private void pict_Leave(object sender, EventArgs e)
        {
            base.Cursor = Cursors.Arrow;
            PictureBox box = sender as PictureBox;
            if (box != null)
            {
                box.BorderStyle = BorderStyle.None;
            }
        }
    }
}
