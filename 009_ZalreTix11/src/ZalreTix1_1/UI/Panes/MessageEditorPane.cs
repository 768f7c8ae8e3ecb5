using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using SEInterfaces.MsgBox.NewUI;
using Com.EltaNex.UI;
using CustomUIControls;

namespace ZalreTix1_1.UI.Panes
{
	/// <summary>
	/// Pane for displaying and editing a message.
	/// </summary>
	public class MessageEditorPane : UserControl, IUIEmbedable
	{
		private Button xpMsgCncl;
		private Button xpMsgValid;
		private TextBox msgText;

		/// <summary>
		/// OK button is used when Cancel button is invisible to be autonomous in the message box.
		/// </summary>
		private Button btnOK2;

		private string defaultMsg = string.Empty;

		private bool showCancelButton = true;

		private System.ComponentModel.IContainer components = null;

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public MessageEditorPane()
		{
			InitializeComponent();

			LocalizedString.LocalizeComponents(this);

			ImageHelper.SetImageToButton(xpMsgValid, ZalteVanImageIndex.button_ok_image, ContentAlignment.MiddleLeft);
			ImageHelper.SetImageToButton(btnOK2, ZalteVanImageIndex.button_ok_image, ContentAlignment.MiddleLeft);
			ImageHelper.SetImageToButton(xpMsgCncl, ZalteVanImageIndex.button_cancel_image, ContentAlignment.MiddleLeft);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether the Cancel button is displayed.
		/// </summary>
		public bool ShowCancelButton
		{
			get { return showCancelButton; }
			set
			{
				showCancelButton = value;
				xpMsgValid.Visible = value;
				xpMsgCncl.Visible = value;
				// the full version of OK button isn't available when the Cancel button is invisible
				btnOK2.Visible = !value;
			}
		}

		/// <summary>
		/// Default message, which could be displayed or not.
		/// </summary>
		public string DefaultMessage
		{
			get { return defaultMsg; }
			set { defaultMsg = value; }
		}

		/// <summary>
		/// Set to true to display the default message into the message box, else false.
		/// </summary>
		public bool DisplayDefaultMessage
		{
			set
			{
				// This copies defaultMsg only at the moment it is set, so set DefaultMessage
				// first; later changes to DefaultMessage do not refresh the text box.
				if (value)
					msgText.Text = defaultMsg;
				else
					msgText.Text = "";
			}
		}

		/// <summary>
		/// Does this message box allow to modify the message text?
		/// </summary>
		public bool AllowMessageModification
		{
			get { return msgText.Enabled; }
			set { msgText.Enabled = value; }
		}

		/// <summary>
		/// Custom or not message to return.
		/// </summary>
		public string Message
		{
			get
			{
				// Text that is empty or only whitespace falls back to defaultMsg; any other text
				// is returned untrimmed.
				if (string.IsNullOrEmpty(msgText.Text.Trim()))
					return defaultMsg;
				else return msgText.Text;
			}
		}

		/// <summary>
		/// Label for message OK button.
		/// </summary>
		public string OKButtonLabel
		{
			set
			{
				// Null restores the localized default, while an empty string is applied as is.
				// Only xpMsgValid is relabelled, never btnOK2.
				if (value != null)
					xpMsgValid.Text = value;
				else
					xpMsgValid.Text = LocalizedString.Get("OK_label");
			}
		}

		/// <summary>
		/// Title for MessageBox form.
		/// </summary>
		public string Title
		{
			get { return Text; }
			// Null is ignored, so the title keeps its previous value.
			set { if (value != null) Text = value; }
		}

		#endregion

		#region Implemented methods from IUIEmbedable

		public Form Embed()
		{
			Form form = UIManager.EmbedUserControl2(this, "MessageBox_title", new Size(380, 300));

			// The embedded dialog cannot be minimized or maximized, and skinned forms also lose
			// their control boxes.
			form.MinimizeBox = form.MaximizeBox = false;

			if (form is SkinnableForm)
				((SkinnableForm) form).HideControlBoxes = true;

			return form;
		}

		#endregion

		#region Message ButtonOK and ButtonCancel Click event handlers

		private void xpMsgValid_Click(object sender, EventArgs e)
		{
			// When the pane is not hosted in a form, the click does nothing.
			if (ParentForm != null)
			{
				// DialogResult is set before Close so the code that opened the form reads OK
				// rather than the default result.
				ParentForm.DialogResult = DialogResult.OK;
				ParentForm.Close();
			}
		}

		private void xpMsgCncl_Click(object sender, EventArgs e)
		{
			if (ParentForm != null)
			{
				ParentForm.DialogResult = DialogResult.Cancel;
				ParentForm.Close();
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated code.

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			xpMsgCncl = new Button();
			xpMsgValid = new Button();
			msgText = new TextBox();
			btnOK2 = new Button();
			SuspendLayout();
			// 
			// xpMsgCncl
			// 
			xpMsgCncl.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Right));
			xpMsgCncl.DialogResult = DialogResult.Cancel;
			xpMsgCncl.Location = new Point(191, 137);
			xpMsgCncl.Name = "xpMsgCncl";
			xpMsgCncl.Size = new Size(105, 24);
			xpMsgCncl.TabIndex = 8;
			xpMsgCncl.Text = "Button.Cancel";
			xpMsgCncl.Click += new EventHandler(xpMsgCncl_Click);
			// 
			// xpMsgValid
			// 
			xpMsgValid.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Left));
			xpMsgValid.DialogResult = DialogResult.OK;
			xpMsgValid.Location = new Point(8, 136);
			xpMsgValid.Name = "xpMsgValid";
			xpMsgValid.Size = new Size(105, 24);
			xpMsgValid.TabIndex = 7;
			xpMsgValid.Text = "Button.OK";
			xpMsgValid.Click += new EventHandler(xpMsgValid_Click);
			// 
			// msgText
			// 
			msgText.AcceptsReturn = true;
			msgText.Anchor =
				((AnchorStyles)
				 (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
			msgText.Location = new Point(8, 10);
			msgText.MaxLength = 255;
			msgText.Multiline = true;
			msgText.Name = "msgText";
			msgText.Size = new Size(288, 120);
			msgText.TabIndex = 6;
			// 
			// btnOK2
			// 
			btnOK2.Anchor = AnchorStyles.Bottom;
			btnOK2.DialogResult = DialogResult.OK;
			btnOK2.Location = new Point(98, 136);
			btnOK2.Name = "btnOK2";
			btnOK2.Size = new Size(105, 24);
			btnOK2.TabIndex = 9;
			btnOK2.Text = "Button.OK";
			btnOK2.Visible = false;
			btnOK2.Click += new EventHandler(xpMsgValid_Click);
			// 
			// MessageEditorPane
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(btnOK2);
			Controls.Add(xpMsgCncl);
			Controls.Add(xpMsgValid);
			Controls.Add(msgText);
			Name = "MessageEditorPane";
			Size = new Size(304, 164);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
