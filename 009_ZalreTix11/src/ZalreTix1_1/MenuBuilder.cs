/*
 * Builds the main menu strip from an embedded menus.xml document and turns menu items on and off
 * to match the current selection. Init creates the single instance, and the instance is cleared
 * when the main form is disposed. Build walks the /menus/menu tree once, adds the items and
 * records each menu item in indexes under its name attribute. Submenu items marked alwaysVisible
 * stay enabled and run a command named after the item. The other submenu items start disabled
 * until Activate enables them and attaches the selected nodes and verb, which MenuBuilder_Click
 * later runs. Clear disables what Activate turned on.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;

using ZalreTix1_1.UI;
using ZalreTix1_1.UI.Command;
using ZalreTix1_1.Explorer;



namespace ZalreTix1_1
{
	public class MenuBuilder
	{
		/// <summary>
		/// Set by Init and reset to null when the main form is disposed, so Init can run again
		/// after that.
		/// </summary>
		private static MenuBuilder instance = null;
		/// <summary>
		/// Items enabled by Activate since the last Clear; Clear uses it to disable them and detach
		/// their click handler.
		/// </summary>
		private readonly Dictionary<string, ToolStripItem> activateIndexes;
		private readonly Dictionary<string, ToolStripItem> indexes;
		private readonly MenuStrip menuStrip;
		private readonly XmlDocument xmlMenu;
		private ExplorerManager explorerManager;
		private SEUIMain seMain;
		private bool build = false;

		private MenuBuilder(MenuStrip menuStrip)
		{
			if (menuStrip == null)
				throw new ArgumentNullException("menuStrip");

			this.indexes = new Dictionary<string, ToolStripItem>();
			this.activateIndexes = new Dictionary<string, ToolStripItem>();
			this.menuStrip = menuStrip;

			// The menu document is loaded once per instance; malformed XML makes Load throw, so
			// Init fails and the instance stays null.
			using (Stream stream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), "menus.xml"))
			{
				this.xmlMenu = new XmlDocument();
				this.xmlMenu.Load(stream);
			}
		}

		public static MenuBuilder Instance
		{
			get { return instance; }
		}

		public static void Init(MenuStrip menuStrip, SEUIMain seMain, ExplorerManager explorerManager)
		{
			// A second Init while the main form is still alive throws rather than replacing the
			// existing instance.
			if (instance == null)
			{
				instance = new MenuBuilder(menuStrip);
				instance.seMain = seMain;
				seMain.Disposed += new EventHandler(seMain_Disposed);
				instance.explorerManager = explorerManager;
			}
			else
				throw new InvalidOperationException("Already initialized");
		}

		static void seMain_Disposed(object sender, EventArgs e)
		{
			instance = null;
		}

		public void Clear()
		{
			MethodInvoker mi;
			// When called from another thread, the method re-runs itself on the main form's thread
			// through a synchronous Invoke, because ToolStrip items should only be changed on that
			// thread.
			if (seMain.InvokeRequired)
			{
				mi = delegate() { Clear(); };
				seMain.Invoke(mi);
			}
			else
			{
				foreach (KeyValuePair<string, ToolStripItem> kvp in activateIndexes)
				{
					kvp.Value.Enabled = false;
					kvp.Value.Click -= new EventHandler(MenuBuilder_Click);
				}

				activateIndexes.Clear();
			}
		}

		public void Activate(string key, IList<UIItemNode> itemNodes, UIMenuItemVerb verb)
		{
			MethodInvoker mi;
			if (seMain.InvokeRequired)
			{
				mi = delegate() { Activate(key, itemNodes, verb); };
				seMain.Invoke(mi);
			}
			else
			{
				// The key may hold several item names separated by semicolons; "open;delete"
				// recurses once for "open" and once for "delete". Names not found in indexes are
				// ignored.
				if (!String.IsNullOrEmpty(key))
				{
					if (key.Contains(";"))
					{
						string[] keys = key.Split(';');
						foreach (string k in keys)
							Activate(k, itemNodes, verb);
					}
					else if (indexes.ContainsKey(key))
					{
						indexes[key].Enabled = true;
						MenuData md = indexes[key].Tag as MenuData;
						if (md != null)
						{
							// An always-visible item keeps its menu_Click command and returns
							// before it is recorded in activateIndexes, so Clear never disables
							// it.
							if (md.AlwaysVisible)
								return;

							md.Tag = new UIMenuItemClickArgs(verb, itemNodes);
							// Removing the handler before adding it keeps exactly one
							// MenuBuilder_Click subscription when the same item is activated
							// repeatedly; removing a handler that is not attached does nothing.
							indexes[key].Click -= new EventHandler(MenuBuilder_Click);
							indexes[key].Click += new EventHandler(MenuBuilder_Click);
						}

						if (!activateIndexes.ContainsKey(key))
							activateIndexes.Add(key, indexes[key]);
					}
				}
			}
		}

		private void MenuBuilder_Click(object sender, EventArgs e)
		{
			try
			{
				ToolStripItem tmp = sender as ToolStripItem;
				if (tmp != null)
				{
					MenuData md = tmp.Tag as MenuData;
					if (md != null)
					{
						UIMenuItemClickArgs args = md.Tag as UIMenuItemClickArgs;
						if (args != null)
						{
							// The verb runs on the first selected node, which also receives the
							// whole node list and the main form's window handle; an empty list
							// throws here and ends in the error message box.
							if (args.Data is UIMenuItemVerb)
								args.ItemNodes[0].ExecuteVerb((UIMenuItemVerb)args.Data, args.ItemNodes, seMain.Handle);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(ex.Message);
				Trace.WriteLine(ex.ToString());
			}
		}

		public void Build()
		{
			// Build runs only once; a second call throws rather than adding the items again.
			if (build)
				throw new InvalidOperationException("Menu already build");

			XmlNodeList nodeList = xmlMenu.SelectNodes("/menus/menu");
			foreach (XmlNode menu in nodeList)
			{
				MenuData md = GetMenuData(menu);
				ToolStripItem item = GetMenuItem(md);
				if (item != null)
				{
					this.menuStrip.Items.Add(item);
					// Separators are not ToolStripDropDownItem, so they are neither indexed nor
					// searched for child menus.
					if (item is ToolStripDropDownItem)
					{
						// Dictionary.Add throws on a repeated name, so name attributes must be
						// unique across all menu levels.
						indexes.Add(md.Name, item);
						Build((ToolStripDropDownItem)item, menu.SelectNodes("menu"));
					}
				}
			}

			build = true;
		}

		private void Build(ToolStripDropDownItem menuItem, XmlNodeList nodeList)
		{
			foreach (XmlNode node in nodeList)
			{
				MenuData md = GetMenuData(node);
				ToolStripItem item = GetMenuItem(md);
				if (item != null)
				{
					menuItem.DropDownItems.Add(item);
					if (item is ToolStripMenuItem)
					{
						indexes.Add(md.Name, item);
						// Top-level menus stay enabled, while submenu items start disabled unless
						// marked always visible.
						if (!md.AlwaysVisible)
							item.Enabled = false;
						else
						{
							item.Click += new EventHandler(menu_Click);
						}
						Build((ToolStripDropDownItem)(ToolStripMenuItem)item, node.SelectNodes("menu"));
					}
				}
			}
		}

		private void menu_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				MenuData md = tsmi.Tag as MenuData;
				if (md != null)
				{
					// The item's name attribute selects which command the factory creates, with
					// the main form as context.
					SEUICommand command = SEUICommandFactory.Instance.CreateCommand(md.Name, seMain, seMain.ParentForm);
					command.Execute();
				}
			}
		}

		private static ToolStripItem GetMenuItem(MenuData menuData)
		{
			// A non-empty version attribute hides the item unless it contains "private" in lower
			// case: "private;pro" is shown, while "pro" and "Private" are skipped. A missing
			// attribute reads as empty, so the item is shown.
			if (!string.IsNullOrEmpty(menuData.Version))
			{
				if (!menuData.Version.Contains("private"))
					return null;
			}
			if (menuData.Name == "separator")
			{
				return new ToolStripSeparator();
			}
			else
			{
				ToolStripMenuItem menu = new ToolStripMenuItem(LocalizedString.Get(menuData.Text));
				// An image takes precedence over an icon, and an icon over icon_ext; with none of
				// them set, the item has no image.
				if (!String.IsNullOrEmpty(menuData.Image))
					menu.Image= ImageHelper.GetBitmap(menuData.Image);
				else if (!string.IsNullOrEmpty(menuData.Icon))
				{
					menu.Image = ImageHelper.GetIcon(menuData.Icon).ToBitmap();
				}
				else if (!string.IsNullOrEmpty(menuData.IconExtension))
					menu.Image = ImageHelper.GetIconOfFileExt(menuData.IconExtension, ImageHelper.IconSize.Small).ToBitmap();

				// The MenuData tag is how Activate and both click handlers find the item's name,
				// flags and pending click arguments.
				menu.Tag = menuData;
				return menu;
			}
		}

		private static MenuData GetMenuData(XmlNode node)
		{
			string name = GetAttribute(node, "name");
			string image = GetAttribute(node, "image");
			string text = GetAttribute(node, "text");
			string icon = GetAttribute(node, "icon");
			string iconExt = GetAttribute(node, "icon_ext");
			// Only the exact string "1" counts, so "true" or "yes" leave the item not always
			// visible.
			bool alwaysVisible = GetAttribute(node, "alwaysVisible") == "1";
			string _version = GetAttribute(node, "version");
			MenuData data = new MenuData()
			{
				Image = image,
				Name = name,
				Text = text,
				Icon = icon,
				IconExtension = iconExt,
				AlwaysVisible = alwaysVisible,
				Version = _version,
			};

			return data;
		}

		private static string GetAttribute(XmlNode node, string attributeName)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (string.IsNullOrEmpty(attributeName))
				throw new ArgumentNullException("attributeName");

			// A missing attribute, or any failure while reading it, yields an empty string rather
			// than null, so callers test with IsNullOrEmpty or compare against literals.
			try
			{
				XmlAttribute _attribute = node.Attributes[attributeName];
				return _attribute == null ? string.Empty : _attribute.Value;
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}
