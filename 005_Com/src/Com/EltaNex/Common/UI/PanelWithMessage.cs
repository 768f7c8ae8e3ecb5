/*
 * Wraps a horizontal SplitContainer whose top panel holds an icon and a message label and whose
 * bottom panel is exposed as ContainerControl for the hosted content. The ShowMessage overloads
 * all funnel into the four-argument version. That version switches to the UI thread when needed,
 * fills the icon and text, uncollapses the top panel and may move the splitter. HideMessage
 * collapses the top panel and puts the splitter back. Both methods share _initialHeight, so the
 * splitter position saved on the first resize is the one every later HideMessage restores.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using Com.EltaNex.Common.ToolBox;


namespace Com.EltaNex.Common.UI
{
	/// <summary>
	/// PanelWithMessage extends Panel by adding a message info at the top of the form.
	/// the message will appear just above the main panel when ShowMessage(string) is called,
	/// and dissapear when HideMessage() is called.
	/// </summary>
	[Designer("Com.EltaNex.Common.UI.PanelWithMessageDesigner", typeof(System.ComponentModel.Design.IDesigner))]
    public class PanelWithMessage : Control
    {
        #region Fields
        private SplitContainer splitContainer;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// -1 means no splitter position has been saved yet. It is set once, on the first
        /// ShowMessage that changes the height, and never reset, so later calls keep restoring that
        /// first value.
        /// </summary>
        private int _initialHeight = -1;
        private Label msgLbl;
        private PictureBox pictureBox;
        //  the image list used to load messagge icon
        private ImageList _imgList = null;
        #endregion Fields

        #region Constructors and Destructor
        public PanelWithMessage()
        {
            InitializeComponent();
        }
        #endregion Constructors and Destructor

        #region Properties
        /// <summary>
        /// Content serialization makes the designer write out the controls placed inside Panel2
        /// rather than replacing the panel itself.
        /// </summary>
        [Description("Container"), Localizable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Control ContainerControl
        {
            get
            {
                return splitContainer.Panel2;
            }
        }

        /// <summary>
        /// Get or Set the image list used to load messagge icon
        /// </summary>
        /// <remarks>
        /// The ImageList used to set Image property; containing images from MessageType
        /// <seealso cref="Com.EltaNex.Common.UI.MessageType"/>
        /// </remarks>
        public ImageList ImageList
        {
            get { return _imgList; }
            set { _imgList = value; }
        }

        [Browsable(true)]
        public Boolean MessageShown
        {
            // Reads and sets only the collapse state; unlike ShowMessage it leaves the text, icon
            // and splitter position untouched.
            get { return !splitContainer.Panel1Collapsed; }
            set { splitContainer.Panel1Collapsed = !value; }
        }
        #endregion Properties

        #region Methods
        public void ShowMessage(string msg)
        {
            // Passing the current SplitterDistance as the height means the splitter is not moved,
            // and -1 means no icon.
            ShowMessage(msg, splitContainer.SplitterDistance, -1, ContentAlignment.MiddleLeft);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);            
        }

        public void ShowMessage(string msg, int imgIdx)
        {
            ShowMessage(msg, splitContainer.SplitterDistance, imgIdx, ContentAlignment.MiddleLeft);
        }

        public void ShowMessage(string msg, int height, int imgIdx)
        {
            ShowMessage(msg, height, imgIdx, ContentAlignment.MiddleLeft);
        }

        public void ShowMessage(string msg, int height, int imgIdx, ContentAlignment imgAlign)
        {
            // Called from another thread, the call is queued with BeginInvoke and returns at once;
            // the same overload then runs again on the control's UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)(() =>
                                                     {
                                                         ShowMessage(msg, height,
                                                                     imgIdx, imgAlign);
                                                     }));
            }
            else
            {
                // A null ImageList or a negative index clears the icon; a non-negative index must
                // be below the image count, or the indexer throws.
                if (_imgList != null && imgIdx >= 0)
                    pictureBox.Image = _imgList.Images[imgIdx];
                else
                    pictureBox.Image = null;
                msgLbl.Text = msg;
                splitContainer.Panel1Collapsed = false;

                // Example: with the splitter at 50, ShowMessage(msg, 80, 0) saves 50 and moves it
                // to 80; HideMessage then returns it to 50.
                if (splitContainer.SplitterDistance != height) // don't act if same size
                {
                    if (_initialHeight == -1)
                        _initialHeight = splitContainer.SplitterDistance; // got initial height, to be restored in HideMessage
                    
                    splitContainer.SplitterDistance = height;
                }

                //NOTE The PanelWithMessage must set Focus in order to focus it's ContainerControl(InnerPanel)
                // otherwise the focus of ContainerControl(InnerPanel) is lost and save fails.
                splitContainer.Panel2.Select();
            }
        }

        public void HideMessage()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)(() =>
                                                     {
                                                         HideMessage();
                                                     }));
            }
            else
            {
                splitContainer.Panel1Collapsed = true;
                // Still -1 means no ShowMessage ever changed the height, so the splitter is left
                // where it is.
                if (_initialHeight > 0) // if we got an initial height
                    splitContainer.SplitterDistance = _initialHeight;
                //NOTE The PanelWithMessage must set Focus in order to focus it's ContainerControl(InnerPanel)
                // otherwise the focus of ContainerControl(InnerPanel) is lost and save fails.
                splitContainer.Panel2.Select();
            }            
        }
        #endregion Methods

        #region Overrides
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Overrides

        /// <summary>
        /// Only the top panel is fixed, so resizing the control changes the content area's height
        /// and keeps the message strip's. The icon takes the first 30 pixels and the label starts
        /// at x 30, stretching right through its anchors.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.msgLbl = new System.Windows.Forms.Label();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.pictureBox);
            this.splitContainer.Panel1.Controls.Add(this.msgLbl);
            this.splitContainer.Size = new System.Drawing.Size(510, 317);
            this.splitContainer.TabIndex = 0;
            this.splitContainer.TabStop = false;
            // 
            // pictureBox
            // 
            this.pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBox.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox.ErrorImage = null;
            this.pictureBox.InitialImage = null;
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.pictureBox.Size = new System.Drawing.Size(30, 50);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            // 
            // msgLbl
            // 
            this.msgLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.msgLbl.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.msgLbl.Location = new System.Drawing.Point(30, 0);
            this.msgLbl.Name = "msgLbl";
            this.msgLbl.Padding = new System.Windows.Forms.Padding(2);
            this.msgLbl.Size = new System.Drawing.Size(115, 50);
            this.msgLbl.TabIndex = 1;
            this.msgLbl.Text = "message";
            this.msgLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PanelWithMessage
            // 
            this.Controls.Add(this.splitContainer);
            this.Name = "PanelWithMessage";
            this.Size = new System.Drawing.Size(510, 317);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
