/*
 * Shows items in a list with checkboxes and passes the ticked ones to PMDocument.CheckIn when the
 * button is clicked. Item adds, updates and removals go straight to the embedded list, and the
 * list's view-loading, menu and change events are re-raised through the base view's handlers.
 * Delete and UpdateView move themselves onto the UI thread with Invoke before touching the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ZalreTix.Client.UIAdapters;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;
using System.Windows.Forms;
using System.Linq;

namespace ZalreTix.Explorer.Views
{
	public class SEFileCheckedOut : SEItemView
	{
		private SEListView seListView1;
		private Button btnSynchronize;
		private IContainer components = null;

		public SEFileCheckedOut()
		{
			InitializeComponent();
			LocalizedString.LocalizeComponents(this);
			ImageHelper.SetImageToButton(btnSynchronize, ZalteVanImageIndex.CheckInCheckOut, ContentAlignment.MiddleLeft);
			// Turning on checkboxes is what gives CheckedItems in the click handler something to
			// return.
			seListView1.ListView.CheckBoxes = true;
		}
		public override void AddItemNode(ISEItemNode itemNode)
		{
			seListView1.AddItemNode(itemNode);
		}
		public override void Update(string key)
		{
			seListView1.Update(key);
		}
		public override void Delete(IPMObject pmObject)
		{
			// Called from another thread, the method runs itself again on the UI thread and waits
			// for it, so only the else branch touches the list.
			if (InvokeRequired)
			{
				MethodInvoker method = delegate
				{
					this.Delete(pmObject);
				};
				Invoke(method);
			}
			else
			{
				seListView1.RemoveItemNode(pmObject);
			}
		}
		public override void UpdateView(bool force)
		{
			if (InvokeRequired)
			{
				MethodInvoker method = delegate
				{
					this.UpdateView(force);
				};
				Invoke(method);
			}
			else
			{
				// Rebuilds the list from the view's current ItemNode.
				seListView1.Init(ItemNode, true);
			}
		}
		public override void UnLoadView()
		{
			seListView1.UnLoad();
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
		private void btnSynchronize_Click(object sender, EventArgs e)
		{
			try
            {
				IList<ISEItemNode> checkedItems = seListView1.CheckedItems;
				List<IPMObject> pmobjs = checkedItems.Select(item => item.PMObject).ToList();
				// With no boxes ticked the call is skipped.
				if (pmobjs.Count > 0)
				{
					PMDocument.CheckIn(pmobjs, this);
				}
			}
			catch (Exception ex)
            {
                // Any exception, including one from reading CheckedItems, is shown as an error
                // instead of leaving the click handler.
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.seListView1 = new SEListView();
			this.btnSynchronize = new Button();
			this.SuspendLayout();
			// 
			// seListView1
			// 
			this.seListView1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.seListView1.Location = new Point(0, 0);
			this.seListView1.Margin = new Padding(0);
			this.seListView1.Name = "seListView1";
			this.seListView1.Size = new Size(463, 362);
			this.seListView1.TabIndex = 0;
			this.seListView1.LoadView += new EventHandler<LoadViewEventArgs>(this.seListView1_LoadView);
			this.seListView1.LoadDynamicMenus += new EventHandler<SEItemSelectedEventArgs>(this.seListView1_LoadDynamicMenus);
			this.seListView1.Changed += new EventHandler(this.seListView1_Changed);
			// 
			// btnSynchronize
			// 
			this.btnSynchronize.Anchor = AnchorStyles.Bottom;
			this.btnSynchronize.BackColor = SystemColors.Control;
			this.btnSynchronize.Location = new Point(175, 365);
			this.btnSynchronize.Name = "btnSynchronize";
			this.btnSynchronize.Size = new Size(113, 25);
			this.btnSynchronize.TabIndex = 3;
			this.btnSynchronize.Text = "Menu.ForceSync";
			this.btnSynchronize.UseVisualStyleBackColor = false;
			this.btnSynchronize.Click += new EventHandler(this.btnSynchronize_Click);
			// 
			// SEFileCheckedOut
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.btnSynchronize);
			this.Controls.Add(this.seListView1);
			this.Name = "SEFileCheckedOut";
			this.Size = new Size(463, 393);
			this.ResumeLayout(false);
		}
	}
}
