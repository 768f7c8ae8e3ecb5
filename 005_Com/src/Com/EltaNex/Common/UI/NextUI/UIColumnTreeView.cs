/*
 * Fills the control with a white, titled panel and lays a borderless tree view over it, 24 pixels
 * down so the title bar shows. The tree is added first, so it sits in front, and it is anchored on
 * all sides to resize with the panel. No tree model is set here.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class UIColumnTreeView : UserControl
    {
        private IContainer components = null;

        CustomUIControls.CustomPanel customPanel1;
        Aga.Controls.Tree.TreeViewAdv treeViewAdv1;

        public UIColumnTreeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Disposes designer components only on explicit disposal, then lets the base class dispose
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        { 
            this.customPanel1 = new CustomUIControls.CustomPanel();
            this.treeViewAdv1 = new Aga.Controls.Tree.TreeViewAdv();
            this.SuspendLayout();
            // 
            // customPanel1
            // 
            this.customPanel1.BackColor = System.Drawing.Color.White;
            this.customPanel1.BorderColor = System.Drawing.Color.Gray;
            this.customPanel1.BorderWidth = 0;
            this.customPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customPanel1.Location = new System.Drawing.Point(0, 0);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Size = new System.Drawing.Size(329, 337);
            this.customPanel1.TabIndex = 0;
            this.customPanel1.TabStop = false;
            this.customPanel1.Text = "customPanel1";
            this.customPanel1.TitleBackColor = System.Drawing.Color.White;
            this.customPanel1.TitleBarHeight = 25;
            this.customPanel1.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.customPanel1.TitleFontColor = System.Drawing.Color.Black;
            this.customPanel1.TitleGradientEndColor = System.Drawing.Color.Empty;
            this.customPanel1.TitleGradientOffset = 1F;
            this.customPanel1.TitlePadding = new System.Windows.Forms.Padding(0);
            this.customPanel1.TitleRadius = 0;
            this.customPanel1.TitleShown = true;
            // 
            // treeViewAdv1
            // 
            this.treeViewAdv1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewAdv1.BackColor = System.Drawing.SystemColors.Window;
            this.treeViewAdv1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeViewAdv1.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeViewAdv1.DragDropMarkColor = System.Drawing.Color.Black;
            this.treeViewAdv1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.treeViewAdv1.Location = new System.Drawing.Point(0, 24);
            this.treeViewAdv1.Model = null;
            this.treeViewAdv1.Name = "treeViewAdv1";
            this.treeViewAdv1.SelectedNode = null;
            this.treeViewAdv1.Size = new System.Drawing.Size(329, 313);
            this.treeViewAdv1.TabIndex = 1;
            this.treeViewAdv1.Text = "treeViewAdv1";
            // 
            // UIColumnTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeViewAdv1);
            this.Controls.Add(this.customPanel1);
            this.Name = "UIColumnTreeView";
            this.Size = new System.Drawing.Size(329, 337);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
