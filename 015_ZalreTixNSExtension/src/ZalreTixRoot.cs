/*
 * A shell namespace folder named ZalreTix that is registered through COM. The static constructor
 * installs an assembly resolver that loads DLLs from the extension's own directory. Inside the
 * Explorer process, the first instance starts ExplorerSrv once and becomes its RootFolder when
 * registration completes. While connected, the children are the groups under PMZalreTix.Root; when
 * disconnected they are a single message node. A reconnect menu verb then restarts the service,
 * and one-shot handlers refresh the view or report the failure.
 */
using System;
using System.Collections;
using System.Diagnostics;
using ZalreTix.Client;
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Helper;
using ZalreTix.NSExtension.Helper.Cache;
using ZalreTix.NSExtension.Helper.Column;
using ZalreTix.NSExtension.Helper.Icon;
using ZalreTix.NSExtension.Helper.Views;
using ZalreTix.NSExtension.Nodes;
using GalleNia.EZNamespaceExtensions;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension
{
	[Guid("28016837-FFF6-4518-B4E9-DFE33611851D")]
	public class ZalreTixRoot : NSEFolder
	{
		[ComRegisterFunction]
		private static void Register(Type type)
		{
			NSEFolder.RegisterExtension(typeof(ZalreTixRoot));
		}

		[ComUnregisterFunction]
		private static void Unregister(Type type)
		{
			NSEFolder.UnregisterExtension(typeof(ZalreTixRoot));
		}
		private readonly string name = "ZalreTix";
		/// <summary>
		/// Static flag shared by all instances in the process, so only the first constructor calls
		/// Start; it is reset when startup throws so a later construction retries.
		/// </summary>
		private static bool init;
		private static string explorerDirectory = string.Empty;

		static ZalreTixRoot()
		{
			// Hooked in the static constructor so the resolver is in place before any instance
			// code needs a dependency.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}

		public ZalreTixRoot()
		{
			Process process = Process.GetCurrentProcess();
			// In any other host process the constructor returns at once and no connection is
			// started.
			if (!process.ProcessName.Equals("Explorer", StringComparison.CurrentCultureIgnoreCase)) { return; }
			try
			{
				if (!ExplorerSrv.Instance.ConnectionOpened)
				{
					if (!init)
					{
						ExplorerSrv.Instance.Start();
						// Once registration completes, Instance_Registered makes this instance the
						// service's RootFolder.
						ExplorerSrv.Instance.Registered += Instance_Registered;
						init = true;

					}
				}
			}
			catch (Exception exc)
			{
				NLogger.Log(exc);
				init = false;
			}
		}

		public static string ExplorerDirectory
		{
			get
			{
				// Double-checked lazy initialisation under a lock on the type object; the value is
				// the directory that holds this assembly.
				if (string.IsNullOrEmpty(explorerDirectory))
				{
					lock (typeof(ZalreTixRoot))
					{
						if (string.IsNullOrEmpty(explorerDirectory))
						{
							explorerDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						}
					}
				}
				return explorerDirectory;
			}
		}

		private void Instance_Registered(Object sender, EventArgs e)
		{
			init = true;
			try
			{
				ExplorerSrv.Instance.RootFolder = this;
				// Unsubscribing means this handler runs at most once per subscription.
				ExplorerSrv.Instance.Registered -= Instance_Registered;
			}
			catch (Exception exc)
			{
				NLogger.Log(exc);
			}
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				// The display name is split at commas and only the simple name is used. For
				// example, "Foo.Bar, Culture=neutral" leads to a search for Foo.Bar.dll beside
				// this assembly. Returning null lets normal resolution failure continue.
				string[] arr = args.Name.Split(',');
				if (arr != null && arr.Length > 0)
				{
					string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					dir = Path.Combine(dir, arr[0].Trim() + ".dll");
					if (File.Exists(dir))
					{
						Assembly a = Assembly.LoadFrom(dir);
						return a;
					}
				}
				return null;
			}
			catch (Exception exc)
			{
				NLogger.Log(exc);
				return null;
			}
		}

		public override NSETargetInfo GetNSETargetInfo()
		{
			return new NSETargetInfo(name, NSETarget.Folder, NSEItemAttributes.IsFolder | NSEItemAttributes.HasSubFolders) {
				NSEVisibility = NSEVisibility.Both,
				IconFile = IconHelper.GetIconPath("image.LogoSE.ico"),
				IconIndex = 0,
				InfoTip = "ZalreTix",
			};
		}

		public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
		{
			// The requested mask is ignored; the root always reports itself as a folder with
			// subfolders.
			return NSEItemAttributes.IsFolder | NSEItemAttributes.HasSubFolders;
		}

		public override string GetDisplayName()
		{
			return name;
		}

		public override object GetColumnValue(ShellColumn column)
		{
			int index = column.Index;
			// Only the name column has a value; every other column shows an empty string.
			switch (index)
			{
				case (int)SEShellColumns.ColumnName:
					return name;
			}
			return string.Empty;
		}

		public override IEnumerable GetChildren(GetChildrenEventArgs e)
		{
			ArrayList result = new ArrayList();
			try
			{
				if ((e.ChildrenType & ChildrenType.Folders) != 0)
				{
					if (ExplorerSrv.Instance.ConnectionOpened)
					{
						// Items are loaded before enumerating; an existing ItemNode is reused,
						// otherwise a new ExGroupNode wraps the group.
						PMZalreTix.Root.PMGroups.LoadItems(false);
						var enumerator = PMZalreTix.Root.PMGroups;
						foreach (PMGroup groupPM in enumerator)
						{
							if (groupPM.ItemNode == null)
								result.Add(new ExGroupNode(groupPM));
							else
								result.Add(groupPM.ItemNode);
						}
					}
					else
					{
						ExMessageNode node = new ExMessageNode(LocalizedString.Get("Message.NotConnected_ZALRETIX"));
						result.Add(node);
					}

				}
			}
			catch (RemotingException)
			{
				// A remoting failure stops the service and, if folders were asked for, shows the
				// not-connected message node instead of groups.
				ExplorerSrv.Instance.Stop();
				if ((e.ChildrenType & ChildrenType.Folders) != 0)
				{
					ExMessageNode node = new ExMessageNode(LocalizedString.Get("Message.NotConnected_ZALRETIX"));
					result.Add(node);
				}
			}
			catch (NullReferenceException)
			{
				// A null reference returns null instead of a list, with no logging.
				result = null;
			}
			catch (Exception exc)
			{
				if (exc is ClientConnectionException)
				{
					ExplorerSrv.Instance.Stop();
					if ((e.ChildrenType & ChildrenType.Folders) != 0)
					{
						ExMessageNode node = new ExMessageNode(LocalizedString.Get("Message.NotConnected_ZALRETIX"));
						result.Add(node);
					}
				}
				else
				{
					// Errors other than a lost client connection are logged and shown to the user,
					// and no children are returned.
					result = null;
					NLogger.Log(exc);
					MessageBoxHelper.ShowError(exc.ToString());
				}
			}
			return result;
		}

		#region prevenant XP sp2

		public override NSEShellView GetCustomView()
		{
			// From major version 6 on, the default view is always used; on older systems the start
			// view appears when not connected or when the check throws.
			if (Environment.OSVersion.Version.Major >= 6)
				return base.GetCustomView();
			bool isConnected = true;
			try
			{
				if (!ExplorerSrv.Instance.ConnectionOpened)
					isConnected = false;
			}
			catch
			{
				isConnected = false;
			}
			if (isConnected)
				return base.GetCustomView();
			return new StartZalreTixView {
				RootFolder = RootFolder
			};

		}

		#endregion

		#region Menu

		public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
		{
			if (e.MenuItem.Verb == "reconnect")
			{
				// The flags are cleared so that each reconnect attempt can produce one refresh or
				// one error message.
				Interlocked.Exchange(ref failed, 0);
				Interlocked.Exchange(ref success, 0);
				// Both handlers are attached before Stop/Start so they catch the outcome of the
				// new start.
				ExplorerSrv.Instance.RegistrationFailed += Instance_RegistrationFailed;
				ExplorerSrv.Instance.Registered += Instance_RegisteredAfterReconnect;
				ExplorerSrv.Instance.Stop();
				ExplorerSrv.Instance.Start();
			}
		}

		public override void GetMenuItems(GetMenuitemsEventArgs e)
		{
			try
			{
				if (!ExplorerSrv.Instance.ConnectionOpened)
				{
					e.Menu.RemoveAll();
					e.Menu.AddItem(LocalizedString.Get("Button.TryConnectZalreTix"), "reconnect", string.Empty);
				}
			}
			catch
			{
				base.GetMenuItems(e);
			}

		}

		/// <summary>
		/// Static 0/1 flags; CompareExchange lets only the first handler call per attempt act.
		/// </summary>
		private static int failed, success = 0;
		private void Instance_RegisteredAfterReconnect(Object sender, EventArgs e)
		{
			ExplorerSrv.Instance.RegistrationFailed -= Instance_RegistrationFailed;
			ExplorerSrv.Instance.Registered -= Instance_RegisteredAfterReconnect;
			if (Interlocked.CompareExchange(ref success, 1, 0) == 0)
			{
				RootFolder.NotifyUpdated();
				RootFolder.RefreshView();
				// After reconnecting, the parent is refreshed and then navigates back into this
				// folder.
				RootFolder.BrowseToChild(this);
			}
		}

		private void Instance_RegistrationFailed(Object sender, EventArgs e)
		{
			ExplorerSrv.Instance.RegistrationFailed -= Instance_RegistrationFailed;
			ExplorerSrv.Instance.Registered -= Instance_RegisteredAfterReconnect;
			if (Interlocked.CompareExchange(ref failed, 1, 0) == 0)
				MessageBoxHelper.ShowError("Error.BrowserConnectZalreTix");
		}

		#endregion

		#region DragAndDrop 

		public override NSEItem DeserializeChild(BinaryReader reader)
		{
			NSEFolder item = null;
			try
			{
				// Serialized form: an Int32 node type, then a string that is either a group
				// permalink Guid or the message text.
				SEItemNodeType nodeType = (SEItemNodeType)reader.ReadInt32();
				if (ExplorerSrv.Instance.ConnectionOpened)
				{
					try
					{

						if (nodeType == SEItemNodeType.GroupNode)
						{
							Guid permalink = new Guid(reader.ReadString());
							PMGroup groupPM = PMZalreTix.Root.PMGroups[permalink];
							if (groupPM != null)
							{
								// An unknown permalink, or an ItemNode that is not an ExGroupNode,
								// leaves item null.
								item = groupPM.ItemNode as ExGroupNode;
							}
						}
						else if (nodeType == SEItemNodeType.MessageNode)
						{
							string message = reader.ReadString();
							item = new ExMessageNode(message);
						}
					}
					catch (Exception)
					{
						// Any failure in the lookup, such as a malformed Guid string, quietly
						// yields null.
						item = null;
					}
				}
				else
				{
					// While disconnected only message nodes can be restored; group nodes yield
					// null.
					if (nodeType == SEItemNodeType.MessageNode)
					{
						string message = reader.ReadString();
						item = new ExMessageNode(message);
					}
				}
			}
			catch (RemotingException)
			{
				item = null;
			}
			catch (IOException)
			{
				// A stream that is truncated or unreadable yields null without a message.
				item = null;
			}
			catch (Exception exc)
			{
				NLogger.Log(exc);
				MessageBoxHelper.ShowError(exc);
				item = null;
			}
			return item;
		}

		#endregion

		#region Column Provider

		public override ShellColumn[] GetColumns()
		{
			// The root shows the same column set as group folders.
			return SEShellColumnBuilder.Get().GroupColumns;
		}

		#endregion
	}
}
