/*
 * A user control that puts a label above a MessageEditorPane and exposes the editor's message and
 * cancel-button setting. Through IUIEmbedable it can be wrapped in a small form by UIManager. The
 * designer sets the label text to a key and the editor's default message to empty, then the
 * constructor localizes the controls and clears the default message again. The form built in Embed
 * has its maximize box turned off and, when it is a SkinnableForm, its control boxes hidden.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using CustomUIControls;
using SEInterfaces.MsgBox.NewUI;

namespace ZalreTix1_1.UI.Panes
{
	public class MessageEditorPaneExt : UserControl, IUIEmbedable
	{
		#region Construction

		public MessageEditorPaneExt()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the controls to be localized already exist.
			LocalizedString.LocalizeComponents(this);
			this.messageEditorPane1.DefaultMessage = string.Empty;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Read-only: the text comes straight from the embedded editor.
		/// </summary>
		public string Message
		{
			get
			{
				return this.messageEditorPane1.Message;
			}
		}

		public bool ShowCancelButton
		{
			get
			{
				return this.messageEditorPane1.ShowCancelButton;
			}
			set
			{
				this.messageEditorPane1.ShowCancelButton = value;
			}
		}
		#endregion

		#region IUIEmbedable Members
		public Form Embed()
        {
            // The host form has a fixed size of 303 by 240 and a title taken from the key
            // "MessageBox_title".
            Form form = UIManager.EmbedUserControl2(this, "MessageBox_title", new Size(303, 240));
			form.MaximizeBox =
			form.MaximizeBox = false;
			// Control boxes can only be hidden on a SkinnableForm; other form types are returned
			// as they are.
			if (form is SkinnableForm)
				(form as SkinnableForm).HideControlBoxes = true;
			return form;
		}
		#endregion

		private System.Windows.Forms.Label label1;
		private MessageEditorPane messageEditorPane1;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components holds only designer-created components; the child controls are disposed
			// by base.Dispose.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.messageEditorPane1 = new ZalreTix1_1.UI.Panes.MessageEditorPane();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(451, 48);
            this.label1.TabIndex = 12;
            this.label1.Text = "Message.SendAcceptRequest";
            // 
            // messageEditorPane1
            // 
            this.messageEditorPane1.AllowMessageModification = true;
            this.messageEditorPane1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.messageEditorPane1.DefaultMessage = "";
            this.messageEditorPane1.Location = new System.Drawing.Point(0, 40);
            this.messageEditorPane1.Name = "messageEditorPane1";
            this.messageEditorPane1.ShowCancelButton = true;
            this.messageEditorPane1.Size = new System.Drawing.Size(463, 313);
            this.messageEditorPane1.TabIndex = 13;
            this.messageEditorPane1.Title = "";
            // 
            // MessageEditorPaneExt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messageEditorPane1);
            this.Controls.Add(this.label1);
            this.Name = "MessageEditorPaneExt";
            this.Size = new System.Drawing.Size(462, 358);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
