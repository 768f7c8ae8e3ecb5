/*
 * Hosts an SEListView of item nodes and forwards its tree-selection, view-loading, dynamic-menu
 * and change events to the SEItemView base through its On methods. Add, update and delete requests
 * pass straight through to the list. Delete and UpdateView first move themselves onto the UI
 * thread, Delete asynchronously and UpdateView synchronously. The list gets a DataObjectProvider
 * in the constructor and is disposed when this control raises Disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// NavigationView
    /// </summary>
    public class SENavigationView : SEItemView
    {
        private SEListView seListView1;
        private Button btnBack;
        private IContainer components = null;

        #region Constructor

        public SENavigationView()
        {
            InitializeComponent();
            this.Disposed += new EventHandler(SENavigationView_Disposed);
            this.seListView1.RegisterDataObject(new DataObjectProvider());
            this.seListView1.SelectTreeItem += new EventHandler<SelectTreeItemArgs>(ListView_SelectTreeItem);
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(this.btnBack, ZalteVanImageIndex.Back, ContentAlignment.MiddleLeft);
        }

        #endregion

        #region Property

        private void ListView_SelectTreeItem(object sender, SelectTreeItemArgs e)
        {
            OnSelectTreeItem(e);
        }

        /// <summary>
        /// Returns false, so UpdateView hides the back button whenever it finds it visible.
        /// </summary>
        private bool ShowBack
        {
            get
            {
                return false;
            }
        }

        public override void AddItemNode(ISEItemNode itemNode)
        {
            this.seListView1.AddItemNode(itemNode);
        }

        public override void Update(string key)
        {
            this.seListView1.Update(key);
        }

        public override void Delete(IPMObject pmObject)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns without waiting, so the
                // removal can happen after Delete has returned to a background caller.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    this.Delete(pmObject);
                });
            }
            else
            {
                this.seListView1.RemoveItemNode(pmObject);
            }
        }

        private void SENavigationView_Disposed(object sender, EventArgs e)
        {
            this.seListView1.Dispose();
        }

        #endregion

        public override void UpdateView(bool force)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the re-entrant call has finished on the
                // UI thread, so the list is initialised before UpdateView returns.
                this.Invoke((MethodInvoker)delegate
                {
                    this.UpdateView(force);
                });
            }
            else
            {
                // Checking Visible first means the hide-and-dock step runs only while the button
                // is still shown, and later updates skip it.
                if (!ShowBack && this.btnBack.Visible == true)
                {
                    this.btnBack.Visible = false;
                    // Fill docking lets the list take over the strip at the bottom that the hidden
                    // button occupied.
                    this.seListView1.Dock = DockStyle.Fill;
                }
                // Reloads the list for the node this view holds, passing force through unchanged.
                this.seListView1.Init(this.ItemNode, force);
            }   
        }

        public override void UnLoadView()
        {
            this.seListView1.UnLoad();
        }

        private void seListView1_LoadDynamicMenus(object sender, SEItemSelectedEventArgs e)
        {
            OnLoadDynamicMenus(e);
        }

        private void seListView1_LoadView(object sender, LoadViewEventArgs e)
        {
            OnLoadView(e);
        }

        private void seListView1_Changed(object sender, EventArgs e)
        {
            OnUpdate(e);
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
            this.seListView1 = new SEListView();
            this.btnBack = new Button();
            this.SuspendLayout();
            // 
            // seListView1
            // 
            this.seListView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.seListView1.Location = new Point(0, 1);
            this.seListView1.Margin = new Padding(0);
            this.seListView1.Name = "seListView1";
            this.seListView1.Size = new Size(451, 384);
            this.seListView1.TabIndex = 0;
            this.seListView1.LoadView += new EventHandler<LoadViewEventArgs>(this.seListView1_LoadView);
            this.seListView1.LoadDynamicMenus += new EventHandler<SEItemSelectedEventArgs>(this.seListView1_LoadDynamicMenus);
            this.seListView1.Changed += new EventHandler(this.seListView1_Changed);
            // 
            // btnBack
            // 
            this.btnBack.Anchor = AnchorStyles.Bottom;
            this.btnBack.AutoSize = true;
            this.btnBack.Location = new Point(188, 392);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(124, 23);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "Menu.Back.Document";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            // 
            // SENavigationView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.seListView1);
            this.Name = "SENavigationView";
            this.Size = new Size(451, 417);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
