/*
 * Drives one shared ToolStrip through static state. Init stores the strip, the window handle and a
 * shared tooltip, and must run before any item is added. Static buttons and separators are
 * appended once, while dynamic buttons are rebuilt from each selection and run their verb on that
 * selection when clicked. Dynamic-item calls made off the UI thread are re-posted to the strip
 * with BeginInvoke. A single ToolTip attached to the strip shows the tips instead of one per
 * button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using System.Drawing;
using System.Diagnostics;
using SEInterfaces.MsgBox;

namespace ZalreTix1_1.Explorer.UpperMenu
{
	public class SEToolStripManager :IDisposable
	{
		#region Fixed Menu Items

			/// <summary>
			/// eventAttached makes sure the strip-level mouse handlers are hooked only once.
			/// lastObject holds the name of the button whose tip is showing, or null.
			/// </summary>
			static bool eventAttached = false;
			static string lastObject = null;
			static IntPtr parentHwnd;
			static ToolTip toolTip;
		#endregion

		#region Dynamic Menu Items
			/// <summary>
			/// Buttons added for the current selection are kept here so ClearDynamicItems removes
			/// exactly these and leaves static items in place.
			/// </summary>
			static readonly List<ToolStripItem> dynamicItems = new List<ToolStripItem>();
		#endregion

		public SEToolStripManager()
		{
		}

		private int m_lastStaticItem = 0;
		ToolStrip m_ts;

		public static SEToolStripManager Manager
		{
			get
			{
				return manager;
			}
		}

		public static UIItemNode CurrentDynamicItem
		{
			get
			{
				return currentDynamicItem;
			}
		}

		static UIItemNode currentDynamicItem = null;


		#region IDisposable Members

		public void Dispose()
		{
		}


		#region Init (Static Menu Item)
		public static void Init(ToolStrip ts, IntPtr hWnd)
		{
			if (ts == null)
				throw new ArgumentNullException("ts");

			// The tip appears at once, hides after 5000 ms and waits 500 ms before reshowing.
			toolTip = new ToolTip();
			toolTip.InitialDelay = 0;
			toolTip.AutoPopDelay = 5000;
			toolTip.ReshowDelay = 500;
			toolTip.UseFading = true;

			manager = new SEToolStripManager();
			manager.m_ts = ts;
			parentHwnd = hWnd;
		}
		#endregion

		#region Dynamic Items
		public static void ClearDynamicItems()
		{
			// Before Init there is nothing to clear, so the call is ignored.
			if (manager == null)
				return;
			if (manager.m_ts.InvokeRequired)
			{
				manager.m_ts.BeginInvoke((MethodInvoker)delegate
				{
					ClearDynamicItems();
				});
				return;
			}

			lock (dynamicItems)
			{
				foreach (ToolStripItem item in dynamicItems)
				{
					manager.m_ts.Items.Remove(item);
				}
				dynamicItems.Clear();
			}
		}
		public static void SetDynamicItem(IList<UIItemNode> itemNodes)
		{
			// Old buttons and menu activations are dropped first, so an empty or null selection
			// leaves no stale buttons.
			ClearDynamicItems();
			MenuBuilder.Instance.Clear();

			if(itemNodes == null || itemNodes.Count == 0)
                return;
			
			// The last node in the selection supplies both the dynamic menu and the context menu,
			// and the whole list is passed as their targets.
			UIItemNode lastItem = itemNodes[itemNodes.Count - 1];
			UIMenuItem menuItem = lastItem.GetDynamicMenus(itemNodes);

			if (currentDynamicItem != lastItem)
				currentDynamicItem = lastItem;
			UIMenuItem contextMenu = new UIMenuItem();
			lastItem.GetContextMenu(contextMenu, itemNodes);
			foreach (UIMenuItem item in contextMenu.Items)
            {
                if (item.Visible && item.Enabled)
                    MenuBuilder.Instance.Activate(item.Id, itemNodes, item.Verb);
            }

			if (menuItem != null && menuItem.Items != null && menuItem.Items.Count > 0)
			{
				foreach (UIMenuItem item in menuItem.Items)
				{
					// Only entries with an image key become buttons, because the button is created
					// with no text.
					if (item.Enabled && item.Visible && !string.IsNullOrEmpty(item.ImageKey))
						SetDynamicItem(item, itemNodes);
				}
			}
		}
	
		private static void SetDynamicItem(UIMenuItem menuItem, IList<UIItemNode> itemNodes)
		{
			if (manager.m_ts.InvokeRequired)
			{
				manager.m_ts.BeginInvoke((MethodInvoker)delegate
				{
					SetDynamicItem(menuItem, itemNodes);
				});
				return;
			}

			lock (dynamicItems)
			{
				// Entries without a name, or whose name is already on the strip, are skipped so no
				// duplicate button is added.
				if (menuItem == null || string.IsNullOrEmpty(menuItem.Name))
					return;
				if (manager.m_ts.Items.ContainsKey(menuItem.Name))
					return;

				Bitmap bitmap;
				try
				{
                    bitmap = ImageHelper.GetBitmap(menuItem.ImageKey);
				}
				catch
				{
					bitmap = null;
				}
				// Unlike a static item, a dynamic entry whose image cannot be loaded gets no
				// button.
				if (bitmap == null)
					return;

				ToolStripItem item = new ToolStripButton(null, bitmap);
				item.Enabled = menuItem.Enabled;
				item.Click += DynamicMenuClick;
				item.Name = menuItem.Name;
				item.ToolTipText = LocalizedString.Get(menuItem.Text);	
				item.Tag = new UIMenuItemClickArgs(menuItem.Verb,itemNodes);
				SetToolTip(item);

				dynamicItems.Add(item);
				manager.m_ts.Items.Add(item);
			}

		}
		#endregion

		#region ToolTip Management
		public static void SetToolTip(ToolStripItem tsi, string tips)
		{
			if (tsi != null)
			{
				tsi.ToolTipText = tips;
				SetToolTip(tsi);
			}
		}

		private static void SetToolTip(ToolStripItem tsi)
		{
			// Strip handlers are attached at most once, the first time an item that already has an
			// owner strip is passed in.
			if (!eventAttached && tsi.Owner != null)
			{
				tsi.Owner.MouseLeave += new EventHandler(ts_MouseLeave);
				tsi.Owner.MouseMove += new MouseEventHandler(ts_MouseMove);

				eventAttached = true;
			}

			tsi.MouseEnter += new EventHandler(tsi_MouseEnter);
		}

		static void ts_MouseMove(object sender, MouseEventArgs e)
		{
			ToolStrip ts = sender as ToolStrip;
			if (ts != null)
			{
				toolTip.SetToolTip(ts, "");
				lastObject = null;
			}
		}

		static void tsi_MouseEnter(object sender, EventArgs e)
		{
			ToolStripButton tsb = sender as ToolStripButton;
			if (tsb != null)
			{
				// Skipping an unchanged name keeps the tip from being reset while the pointer
				// stays on one button; moving over or leaving the strip clears lastObject.
				if (lastObject != tsb.Name)
				{
					toolTip.SetToolTip(tsb.Owner, LocalizedString.Get(tsb.ToolTipText));
				}
				lastObject = tsb.Name;
			}
		}

		static void ts_MouseLeave(object sender, EventArgs e)
		{
			ToolStrip ts = sender as ToolStrip;
			if (ts != null)
			{
				toolTip.SetToolTip(ts, "");
				lastObject = null;
			}
		}
		#endregion

		#region Event Handlers
		static void DynamicMenuClick(object sender, EventArgs e)
		{
			try
			{
				ToolStripItem clicked = sender as ToolStripItem;
				if (clicked != null)
				{
					UIMenuItemClickArgs args = clicked.Tag as UIMenuItemClickArgs;
					if (args != null)
					{
                        // The verb runs on the first node with the whole selection and the window
                        // handle from Init. Any failure is shown in a message box and traced
                        // instead of leaving the click handler.
                        if (args.Data is UIMenuItemVerb)
                            args.ItemNodes[0].ExecuteVerb((UIMenuItemVerb)args.Data, args.ItemNodes, parentHwnd);
					}
				}
				
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(ex.Message);
				Trace.WriteLine(ex.ToString());
			}
		}
		#endregion
		#region Static Menu items
		public static void SetStaticItem(string name, string imageKey, string text, UIMenuItemVerb verb, EventHandler clickEventhandler)
		{
			if (string.IsNullOrEmpty(name))
				return;
			// A name already on the strip is ignored, and a missing image still gives a button
			// without a picture.
			if (manager.m_ts.Items.ContainsKey(name))
				return;

			Bitmap bitmap;
			try
			{
                bitmap = ImageHelper.GetBitmap(imageKey);
			}
			catch
			{
				bitmap = null;
			}
			ToolStripItem item = new ToolStripButton(null, bitmap, clickEventhandler, name);
			item.ToolTipText = text;
			item.Tag = verb;
			SetToolTip(item);
			manager.m_ts.Items.Add(item);
			manager.m_lastStaticItem++;
		}

		public static void SetStaticSeparator()
		{
			manager.m_ts.Items.Add(new ToolStripSeparator());
			manager.m_lastStaticItem++;
		}
		#endregion
		
		#region Static Managers
		private static SEToolStripManager manager = null;
		#endregion

		#endregion
	}
}
