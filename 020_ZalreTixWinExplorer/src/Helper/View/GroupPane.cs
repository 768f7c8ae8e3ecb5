/*
 * Designer-built pane for group settings: name, description, type, moderator, initial members and
 * a protection checkbox. It is laid out as right-aligned bold labels at x 4 beside inputs at x 125
 * that stretch with the control.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using GalleNia.EZShellExtensions.Globals;
using System.Collections.Generic;

namespace ZalreTixWinExplorer.Helper.View
{
	public class GroupPane : UserControl
	{
		private CheckedListBox grpInitUsers;
		private ComboBox moderatorList;
		private Label groupModLbl;
		private Label groupMembersLbl;
		private ComboBox groupType;
		private Label groupNameLbl;
		private TextBox groupDescr;
		private TextBox groupName;
		private Label groupDescLbl;
		private Label groupTypeLbl;

		private CheckBox chkPwd;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases only the designer container; the base class disposes the child controls.
			if ( disposing && ( components != null ) )
			{
				components.Dispose ();
			}

			base.Dispose ( disposing );
		}

		#region Code généré par le Concepteur de composants
		private System.ComponentModel.IContainer components = null;

		public GroupPane()
		{
			// Cet appel est requis par le Concepteur de formes Windows Forms.
			InitializeComponent();
			// Must run after InitializeComponent, because the texts set there, such as
			// Label.GroupName, are localization keys that this call replaces.
			LocalizedString.LocalizeComponents(this);
		}

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpInitUsers = new CheckedListBox();
			this.moderatorList = new ComboBox();
			this.groupModLbl = new Label();
			this.groupMembersLbl = new Label();
			this.groupType = new ComboBox();
			this.groupNameLbl = new Label();
			this.groupDescr = new TextBox();
			this.groupName = new TextBox();
			this.groupDescLbl = new Label();
			this.groupTypeLbl = new Label();
			this.chkPwd = new CheckBox();
			this.SuspendLayout();
			// 
			// grpInitUsers
			// 
			this.grpInitUsers.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.grpInitUsers.CheckOnClick = true;
			this.grpInitUsers.Location = new System.Drawing.Point(125, 144);
			this.grpInitUsers.Name = "grpInitUsers";
			this.grpInitUsers.Size = new System.Drawing.Size(303, 169);
			this.grpInitUsers.TabIndex = 33;
			// 
			// moderatorList
			// 
			this.moderatorList.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.moderatorList.DropDownStyle = ComboBoxStyle.DropDownList;
			this.moderatorList.Location = new System.Drawing.Point(125, 117);
			this.moderatorList.Name = "moderatorList";
			this.moderatorList.Size = new System.Drawing.Size(303, 21);
			this.moderatorList.TabIndex = 29;
			// 
			// groupModLbl
			// 
			this.groupModLbl.BackColor = System.Drawing.Color.Transparent;
			this.groupModLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.groupModLbl.Location = new System.Drawing.Point(4, 117);
			this.groupModLbl.Name = "groupModLbl";
			this.groupModLbl.Size = new System.Drawing.Size(119, 21);
			this.groupModLbl.TabIndex = 30;
			this.groupModLbl.Text = "Label.Moderator";
			this.groupModLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupMembersLbl
			// 
			this.groupMembersLbl.BackColor = System.Drawing.Color.Transparent;
			this.groupMembersLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.groupMembersLbl.Location = new System.Drawing.Point(4, 143);
			this.groupMembersLbl.Name = "groupMembersLbl";
			this.groupMembersLbl.Size = new System.Drawing.Size(119, 21);
			this.groupMembersLbl.TabIndex = 32;
			this.groupMembersLbl.Text = "Label.Members";
			this.groupMembersLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupType
			// 
			this.groupType.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.groupType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.groupType.Items.AddRange(new object[] {
				"Label.Normal",
				"Label.Moderated",
				"Label.Confidential"});
			this.groupType.Location = new System.Drawing.Point(125, 87);
			this.groupType.Name = "groupType";
			this.groupType.Size = new System.Drawing.Size(303, 21);
			this.groupType.TabIndex = 28;
			// 
			// groupNameLbl
			// 
			this.groupNameLbl.BackColor = System.Drawing.Color.Transparent;
			this.groupNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.groupNameLbl.Location = new System.Drawing.Point(4, 27);
			this.groupNameLbl.Name = "groupNameLbl";
			this.groupNameLbl.Size = new System.Drawing.Size(119, 21);
			this.groupNameLbl.TabIndex = 23;
			this.groupNameLbl.Text = "Label.GroupName";
			this.groupNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupDescr
			// 
			this.groupDescr.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.groupDescr.Location = new System.Drawing.Point(125, 57);
			this.groupDescr.Name = "groupDescr";
			this.groupDescr.Size = new System.Drawing.Size(303, 20);
			this.groupDescr.TabIndex = 26;
			// 
			// groupName
			// 
			this.groupName.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.groupName.Location = new System.Drawing.Point(125, 27);
			this.groupName.Name = "groupName";
			this.groupName.Size = new System.Drawing.Size(303, 20);
			this.groupName.TabIndex = 24;
			// 
			// groupDescLbl
			// 
			this.groupDescLbl.BackColor = System.Drawing.Color.Transparent;
			this.groupDescLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.groupDescLbl.Location = new System.Drawing.Point(4, 57);
			this.groupDescLbl.Name = "groupDescLbl";
			this.groupDescLbl.Size = new System.Drawing.Size(119, 21);
			this.groupDescLbl.TabIndex = 25;
			this.groupDescLbl.Text = "Label.GroupDesc";
			this.groupDescLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupTypeLbl
			// 
			this.groupTypeLbl.BackColor = System.Drawing.Color.Transparent;
			this.groupTypeLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.groupTypeLbl.Location = new System.Drawing.Point(4, 87);
			this.groupTypeLbl.Name = "groupTypeLbl";
			this.groupTypeLbl.Size = new System.Drawing.Size(119, 21);
			this.groupTypeLbl.TabIndex = 27;
			this.groupTypeLbl.Text = "Label.GroupType";
			this.groupTypeLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chkPwd
			// 
			this.chkPwd.Anchor = ((((AnchorStyles.Bottom | AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.chkPwd.BackColor = System.Drawing.Color.Transparent;
			this.chkPwd.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkPwd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.chkPwd.Location = new System.Drawing.Point(98, 319);
			this.chkPwd.Name = "chkPwd";
			this.chkPwd.Size = new System.Drawing.Size(330, 23);
			this.chkPwd.TabIndex = 31;
			this.chkPwd.Text = "Label.Securization";
			this.chkPwd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkPwd.UseVisualStyleBackColor = false;
			// 
			// GroupPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.grpInitUsers);
			this.Controls.Add(this.moderatorList);
			this.Controls.Add(this.groupModLbl);
			this.Controls.Add(this.groupMembersLbl);
			this.Controls.Add(this.groupType);
			this.Controls.Add(this.groupNameLbl);
			this.Controls.Add(this.groupDescr);
			this.Controls.Add(this.groupName);
			this.Controls.Add(this.groupDescLbl);
			this.Controls.Add(this.groupTypeLbl);
			this.Controls.Add(this.chkPwd);
			this.Name = "GroupPane";
			this.Size = new System.Drawing.Size(472, 368);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
