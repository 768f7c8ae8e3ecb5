/*
 * Keeps the shell's cached explorer tree in step with remote file-system events, and handles the
 * shell callbacks for opening items, building and drawing context menus, rebuilding saved children
 * and deleting. Remote events enter through RemoteFSEventArrived, which sorts them into document,
 * folder and group families. Each family's dispatcher reads the payload dictionary by string key
 * and calls a private handler. The handlers look up explorer objects in the cache by Id and
 * ItemType, then refresh, notify, add, delete or evict them. All of this shares the two static
 * readonly helpers declared at the end of the class, and OnDrawMenuItem records the help string of
 * the last menu item it drew.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Com.EltaNex.Common;
using GroupService = Com.EltaNex.Common.GroupService;
using Com.EltaNex.UI;
using ZalreTixWinExplorer.Helper.Cache;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.Menu;
using SEInterfaces;
using SEInterfaces.Remotable;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTixWinExplorer.Helper.CommonImp
{
	/// <summary>
	/// Common functions used by folder
	/// </summary>
	public class SEFolderCommonImp
	{
		#region Group

		/// <summary>
		/// Group Emptied
		/// </summary>
		/// <param name="group">IRemoteFSChangable</param>
		private static void GroupEmptyBin(IRemoteFSChangable group)
		{
			// Only objects whose ObjectType is Group are handled. The recycle bin is looked up
			// under the group's own Id, so the bin and its group share an Id in the cache.
			if(group!=null && group.ObjectType == RemoteObjectType.Group)
			{
				// With false as the last argument and the null check that follows, a bin that was
				// never cached is skipped rather than handled.
				SERecycleBin recyle = remoteHelper.GetExplorerObject(group.Id, ItemType.RecycleBin, false) as SERecycleBin;
				if(recyle!=null)
				{
					recyle.RefreshView();
				}
			}
		}

		/// <summary>
		/// Group Refreshed
		/// </summary>
		/// <param name="group">IRemoteFSChangable</param>
		private static void GroupRefresh(IRemoteFSChangable group)
		{
			if(group!=null)
			{
				// Only NotifyUpdated is called here, which updates the node itself.
				// GroupDataChanged does the reverse and calls only RefreshView.
				SEGroup seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
				if(seGroup!=null)
				{
					seGroup.NotifyUpdated();
				}
			}
		}

		/// <summary>
		/// Group Peer Left
		/// </summary>
		/// <param name="group">The Group</param>
		/// <param name="peer">The Peer</param>
		private static void GroupPeerLeaved(IRemoteFSChangable group, IRemoteFSChangable peer)
		{
			// Both arguments must be present. Otherwise the event is dropped and neither the node
			// nor the cache changes.
			if(group!=null && peer!=null)
			{
				// update group
				var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
				if(seGroup!=null)
				{
					// The group node is notified and then its view is refreshed, whichever peer
					// left.
					seGroup.NotifyUpdated();
					seGroup.RefreshView();
				}

				// clear group cache
				var localId = PeerService.Local;
				// The group's cached objects are cleared only when the peer that left is the local
				// peer, matched by Id against PeerService.Local. When another peer leaves, only
				// the node above is updated.
				if(peer.Id==localId)
				{
					remoteHelper.ClearGroupObject(group.Id);
				}
			}
		}

		/// <summary>
		/// Group Data Changed
		/// </summary>
		/// <param name="group">The Group</param>
		private static void GroupDataChanged(IRemoteFSChangable group)
		{
			if(group!=null)
			{
				var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
				if(seGroup!=null) seGroup.RefreshView();
			}
		}
		/// <summary>
		/// Group Peer Join
		/// </summary>
		private static void GroupPeerJoined(IRemoteGroup group, IRemoteFSChangable peer)
		{
			if(group!=null && peer!=null)
			{
				if(peer.Id == PeerService.Local)
				{
				}
			}
		}
		/// <summary>
		/// Group Peer UnRevoked
		/// </summary>
		private static void GroupPeerUnRevoked(IRemoteGroup group, IRemotePeer peer)
		{
			if(group!=null && peer!=null)
			{

			}
		}

		/// <summary>
		/// Group Peer Revoked
		/// </summary>
		/// <param name="group">The Group</param>
		/// <param name="peer">The Peer</param>
		private static void GroupPeerRevoked(IRemoteFSChangable group, IRemoteFSChangable peer)
		{
			if(group!=null && peer!=null)
			{
				if(peer.Id == PeerService.Local) // revoked
				{
					// Only a revocation of the local peer touches the group node. A revocation of
					// any other peer changes nothing here.
					var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
					if(seGroup!=null)
					{
						seGroup.RefreshView();

						// key activity: update group
						seGroup.NotifyUpdated();
					}
				}
			}
		}

		/// <summary>
		/// Group Welcome Peer
		/// </summary>
		/// <param name="group">IRemoteGroup</param>
		private static void GroupWelcomePeer(IRemoteGroup group)
		{
		}
		/// <summary>
		/// Group Deleted
		/// </summary>
		/// <param name="group">IRemoteFSChangable</param>
		private static void GroupDeleted(IRemoteFSChangable group)
		{
			if(group!=null)
			{
				var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
				// The node is deleted only if it is cached, but the group's cache entries are
				// cleared in either case.
				if (seGroup != null) seGroup.Delete();

				remoteHelper.ClearGroupObject(group.Id);
			}
		}
		/// <summary>
		/// Gruop State Changed
		/// </summary>
		/// <param name="p">Whether the change is local</param>
		/// <param name="group">The Group</param>
		/// <param name="state">The new group state</param>
		/// <param name="peer">The Peer</param>
		private static void GroupStateChanged(bool p, IRemoteGroup group, GroupService.GroupState state, IRemotePeer peer)
		{
			// Online and Offline refresh the root node, and Offline also refreshes the group node.
			// SynchronizationEnd refreshes only the group node, and any other state is ignored.
			// For example, an Online event refreshes and notifies only the root node.
			if (group != null)
			{
				if (state == GroupService.GroupState.Online || state == GroupService.GroupState.Offline)
				{
					// The root node is cached under the empty Guid with the DrareNor type.
					var root = remoteHelper.GetExplorerObject(Guid.Empty, ItemType.DrareNor, false) as SEBrowserRoot;
					if (root != null)
					{
						root.RefreshView();
						root.NotifyUpdated();
					}

					if (state == GroupService.GroupState.Offline)
					{
						var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
						if (seGroup != null)
						{
							seGroup.RefreshView();
							seGroup.NotifyUpdated();
						}
					}

				}
				else if (state == GroupService.GroupState.SynchronizationEnd)
				{
					var seGroup = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, false) as SEGroup;
					if (seGroup != null)
					{
						seGroup.RefreshView();
						seGroup.NotifyUpdated();
					}
				}
			}
		}

		#endregion

		#region Service

		/// <summary>
		/// Remote Peer Service
		/// </summary>
		private static IRemotePeerService PeerService { get { return remoteHelper; } }

		/// <summary>
		/// Remote Global Service
		/// </summary>
		private static IRemoteGlobalService GlobalService { get { return remoteHelper; } }
		#endregion

		#region Remote File Event

		/// <summary>
		/// Each case checks that its keys are present before reading them, and a missing key drops
		/// the event with no effect. The values are converted with "as", so a value of the wrong
		/// type arrives as null and is stopped by the handler's own null checks. The Guid values
		/// are instead unboxed with a direct cast.
		/// </summary>
		private static void RemoteDocumentEventArrived(RemoteFSEventType eventType, IDictionary<string,object> args)
		{
			switch(eventType)
			{
				case RemoteFSEventType.ReleaseDeleted:
					if (args.ContainsKey("release")) ReleaseDeleted(args["release"] as IRemoteRelease);
					break;

				case RemoteFSEventType.ReleaseValidated:
					if (args.ContainsKey("release")) NewReleaseValidated(args["release"] as IRemoteRelease);
					break;

				case RemoteFSEventType.ReleaseChanged:
					if (args.ContainsKey("release")) ReleaseChanged(args["release"] as IRemoteRelease);
					break;

				case RemoteFSEventType.DocumentCreated:
					if (args.ContainsKey("folder") && args.ContainsKey("document"))
						DocumentCreated(args["folder"] as IRemoteFolder,args["document"] as IRemoteDocument);
					break;

				case RemoteFSEventType.DocumentDeleted:
					if (args.ContainsKey("document"))
						DocumentDeleted(args["document"] as IRemoteDocument);
					break;

				case RemoteFSEventType.DocumentUndeleted:
					if (args.ContainsKey("document") && args.ContainsKey("folder"))
						DocumentUndeleted(args["document"] as IRemoteDocument,args["folder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.DocumentMoved:
					if (args.ContainsKey("document") && args.ContainsKey("folder") && args.ContainsKey("fromFolder"))
						DocumentMoved(args["document"] as IRemoteDocument,args["folder"] as IRemoteFolder,args["fromFolder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.DocumentChanged:
					if (args.ContainsKey("document") && args.ContainsKey("releaseId"))
						DocumentChanged(
							args["document"] as IRemoteDocument,
							(Guid) args["releaseId"]);
					break;

				case RemoteFSEventType.DocumentCheckIn:
					// The prevReleaseId key must be present for the event to be handled, but only
					// the document and the release are passed on.
					if (args.ContainsKey("document") && args.ContainsKey("release") && args.ContainsKey("prevReleaseId"))
						DocumentCheckIn(args["document"] as IRemoteDocument,args["release"] as IRemoteRelease);
					break;

				case RemoteFSEventType.DocumentCheckOut:
					if (args.ContainsKey("document") && args.ContainsKey("release"))
						DocumentCheckOut(args["document"] as IRemoteDocument,args["release"] as IRemoteRelease);
					break;

				case RemoteFSEventType.DocumentUnCheckOut:
					if (args.ContainsKey("document"))
						DocumentUnCheckOut(args["document"] as IRemoteDocument);
					break;

				case RemoteFSEventType.DocumentDestroyed:
					// A destroyed document arrives as a bare Guid under document_id, not as a
					// remote document. The handler therefore works from the cached recycle entry
					// alone.
					if (args.ContainsKey("document_id"))
						DocumentDestroyed((Guid)args["document_id"]);
					break;

				default:
					break;
			}
		}
		/// <summary>
		/// Walks up from a recycle item's parent and deletes each ancestor folder that has no
		/// children. The walk stops at the first folder that still holds something, at the recycle
		/// bin, or at a parent that is not an SEFolder. Take Bin &gt; A &gt; B &gt; item: if B has
		/// no children, B is deleted and A is checked next; if A still holds anything, the walk
		/// stops there.
		/// </summary>
		private static void DeleteEmptyRecyleFolder(SEItemInterface item)
		{
			if(item!=null && (item.Type == ItemType.RecycleDocument || item.Type == ItemType.RecycleFolder))
			{
				// The item is cast directly to NSEItem to reach ParentFolder, so the caller must
				// pass an NSEItem.
				for(SEFolder next = ((NSEItem)item).ParentFolder as SEFolder;next!=null;next = next.ParentFolder as SEFolder)
				{
					if(next.Type == ItemType.RecycleBin) break;

					// Folders and non-folders are both requested. If the result is not enumerable,
					// children is null and the folder counts as empty, so it gets deleted.
					var children = next.GetChildren(new GetChildrenEventArgs(ChildrenType.Folders | ChildrenType.NonFolders)) as System.Collections.IEnumerable;
					// Only the first element is fetched, which is enough to tell empty from
					// non-empty without walking the whole list.
					if(children!=null && children.GetEnumerator().MoveNext()) break;

					next.Delete();
				}
			}
		}
		/// <summary>
		/// Only the group key is checked before dispatch. The peer, local and state values are read
		/// with the indexer, so the sender must supply them whenever the handler uses them.
		/// </summary>
		private static void RemoteGroupEventArrived(RemoteFSEventType type, IDictionary<string,object> args)
		{
			switch(type)
			{
				case RemoteFSEventType.GroupEmptyBin:
					if (args.ContainsKey("group")) GroupEmptyBin(args["group"] as IRemoteGroup);
					break;
				case RemoteFSEventType.GroupRefresh:
					if (args.ContainsKey("group")) GroupRefresh(args["group"] as IRemoteGroup);
					break;
				case RemoteFSEventType.GroupPeerLeaved:
					if (args.ContainsKey("group")) GroupPeerLeaved(args["group"] as IRemoteGroup, args["peer"] as IRemotePeer);
					break;
				case RemoteFSEventType.GroupDataChanged:
					if (args.ContainsKey("group")) GroupDataChanged(args["group"] as IRemoteGroup);
					break;
				case RemoteFSEventType.GroupStateChanged:
					// The local and state values are unboxed directly, so they must hold a bool
					// and a GroupService.GroupState.
					if (args.ContainsKey("group")) GroupStateChanged((bool)args["local"], args["group"] as IRemoteGroup, (GroupService.GroupState)args["state"],args["peer"] as IRemotePeer);
					break;
				case RemoteFSEventType.GroupDeleted:
					if (args.ContainsKey("group")) GroupDeleted(args["group"] as IRemoteGroup);
					break;
				case RemoteFSEventType.GroupWelcomePeer:
					if (args.ContainsKey("group")) GroupWelcomePeer(args["group"] as IRemoteGroup);
					break;
				case RemoteFSEventType.GroupPeerRevoked:
					if (args.ContainsKey("group")) GroupPeerRevoked(args["group"] as IRemoteGroup, args["peer"] as IRemotePeer);
					break;
				case RemoteFSEventType.GroupPeerUnRevoked:
					if (args.ContainsKey("group")) GroupPeerUnRevoked(args["group"] as IRemoteGroup, args["peer"] as IRemotePeer);
					break;
				case RemoteFSEventType.GroupPeerJoined:
					if (args.ContainsKey("group")) GroupPeerJoined(args["group"] as IRemoteGroup, args["peer"] as IRemotePeer);
					break;
			}
		}
		/// <summary>
		/// Each case follows the same rule as the document dispatcher: every required key must be
		/// present, or the event is dropped.
		/// </summary>
		private static void RemoteFolderEventArrived(RemoteFSEventType eventType, IDictionary<string,object> args)
		{
			switch(eventType)
			{
				case RemoteFSEventType.FolderDeleteList:
					if (args.ContainsKey("folder") && args.ContainsKey("group")) FolderDeleteList(args["group"] as IRemoteGroup, args["folder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.FolderMoveList:
					if(args.ContainsKey("group") && args.ContainsKey("sourceFolder") && args.ContainsKey("destinationFolder"))
					{
						FolderMoveList(args["group"] as IRemoteGroup, args["sourceFolder"] as IRemoteFolder, args["destinationFolder"] as IRemoteFolder);
					}
					break;

				case RemoteFSEventType.FolderCreated:
					if (args.ContainsKey("folder") && args.ContainsKey("parentFolder"))
						FolderCreated(args["folder"] as IRemoteFolder, args["parentFolder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.FolderDataChanged:
					if (args.ContainsKey("folder"))
						FolderDataChanged(args["folder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.FolderDeleted:
					if (args.ContainsKey("folder"))
						FolderDeleted(args["folder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.FolderUndeleted:
					if (args.ContainsKey("folder") && args.ContainsKey("parentFolder"))
						FolderUndeleted(args["folder"] as IRemoteFolder,args["parentFolder"] as IRemoteFolder);
					break;

				case RemoteFSEventType.FolderMoved:
					if (args.ContainsKey("folder") && args.ContainsKey("parentFolder") && args.ContainsKey("fromFolder"))
					{
						FolderMoved(args["folder"] as IRemoteFolder,args["parentFolder"] as IRemoteFolder,args["fromFolder"] as IRemoteFolder);
					}
					break;

				case RemoteFSEventType.FolderDestroyed:
					// The peer key must be present for the event to be handled, but only the group
					// and the folder are passed on.
					if (args.ContainsKey("group") && args.ContainsKey("folder") && args.ContainsKey("peer"))
					{
						FolderDestroyed(args["group"] as IRemoteGroup, args["folder"] as IRemoteFolder);
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Remote FS Event Arrived
		/// </summary>
		public static void RemoteFSEventArrived(RemoteFSEventType eventType, Dictionary<string, object> args)
		{
			// When the remote side cannot be reached, the event is dropped without being queued.
			if(remoteHelper.CanRemoteConnect)
			{
				// A RemotingException raised anywhere in dispatch marks the helper as
				// disconnected. Any other exception propagates to the caller.
				try
				{
					// Handlers run while holding the object returned by ThreadLock.Get(). They
					// therefore never interleave with each other or with other code that locks the
					// same object.
					lock(ThreadLock.Get())
					{
					    // Each event type is routed only by its family, and each family dispatcher
					    // then picks the handler and unpacks the arguments. Types not listed fall
					    // through to default and are ignored.
					    switch (eventType)
					    {
					        // File Event
					        case RemoteFSEventType.DocumentDestroyed:
					        case RemoteFSEventType.DocumentChanged:
					        case RemoteFSEventType.DocumentCheckIn:
					        case RemoteFSEventType.DocumentCheckOut:
					        case RemoteFSEventType.DocumentCreated:
					        case RemoteFSEventType.DocumentDeleted:
					        case RemoteFSEventType.DocumentMoved:
					        case RemoteFSEventType.DocumentUnCheckOut:
					        case RemoteFSEventType.DocumentUndeleted:
					        case RemoteFSEventType.ReleaseDeleted:
					        case RemoteFSEventType.ReleaseChanged:
					        case RemoteFSEventType.ReleaseValidated:
					            RemoteDocumentEventArrived(eventType, args);
					            break;
					        // Folder Event
					        case RemoteFSEventType.FolderCreated:
					        case RemoteFSEventType.FolderDataChanged:
					        case RemoteFSEventType.FolderDeleted:
					        case RemoteFSEventType.FolderMoved:
					        case RemoteFSEventType.FolderUndeleted:
					        case RemoteFSEventType.FolderDeleteList:
					        case RemoteFSEventType.FolderMoveList:
					        case RemoteFSEventType.FolderDestroyed:
					            RemoteFolderEventArrived(eventType, args);
					            break;
					        // Group Event
					        case RemoteFSEventType.GroupRefresh:
					        case RemoteFSEventType.GroupDataChanged:
					        case RemoteFSEventType.GroupDeleted:
					        case RemoteFSEventType.GroupEmptyBin:
					        case RemoteFSEventType.GroupPeerJoined:
					        case RemoteFSEventType.GroupPeerLeaved:
					        case RemoteFSEventType.GroupPeerRevoked:
					        case RemoteFSEventType.GroupPeerUnRevoked:
					        case RemoteFSEventType.GroupSettingsApplied:
					        case RemoteFSEventType.GroupStateChanged:
					        case RemoteFSEventType.GroupWelcomePeer:
					            RemoteGroupEventArrived(eventType, args);
					            break;
					        default:
					            break;
					    }
					}
				}
				catch(RemotingException)
				{
					// remoting connection error
					remoteHelper.SetDisconnected();
				}
			}
		}

		#endregion

		#region Selection Changed

		/// <summary>
		/// On Item Open
		/// </summary>
		/// <param name="e">The Event Args</param>
		/// <returns>Indicate Open item whether successful</returns>
		public static bool OnOpen(ExecuteMenuitemsEventArgs e)
		{
			// Returns true once the open calls have been issued while connected. It returns false
			// when not connected or when an exception is caught. An ExplorerException's message is
			// shown to the user; any other exception is only logged.
			try
			{
				if(remoteHelper.CanRemoteConnect)
				{
					var items = e.Children;
					Guid svid = Guid.Empty;
					// The document UI logic comes from SERemoteHelper.Get(), the same accessor
					// that initialises the remoteHelper field.
					var logic = SERemoteHelper.Get().DocumentUILogic;

					bool isRelease=true; //Open release rather than document
					// Each item in e.Children is cast to NSEItem by the foreach. A document is
					// opened by its Id as a document, and a release by its Id as a release.
					foreach (NSEItem currentItem in items)
					{
						var document = currentItem as SEDocument;
						if(document!=null)
						{
							svid = document.Id;
							isRelease = false;
						}
						else
						{
							var release = currentItem as SERelease;
							if(release!=null)
							{
								svid = release.Id;
								isRelease = true;
							}
						}

						// One open call is made per selected item, inside the loop, so a
						// multi-selection opens each item in turn.
						logic.OpenDocumentOrRelease(e.HWnd, svid, true, isRelease, null, null);
					}
					return true;
				}
				return false;
			}
			catch (ExplorerException ex)
			{
				MessageBoxHelper.ShowError(ex.Message);
				return false;
			}
			catch(Exception ex)
			{
				LogHelper.WriteLine(ex.ToString(),true);
				return false;
			}
		}

		#endregion

		#region Context Menu

		/// <summary>
		/// On Measure Menu Item
		/// </summary>
		/// <param name="e">The Event Args</param>
		public static void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
		{
			// Only items with a help string get a custom size; all others keep the size the caller
			// already set. The height is the system menu height. The width is the caption width
			// measured in the system menu font and truncated to int, so a caption measuring 57.8
			// pixels gives 57.
			if (!string.IsNullOrEmpty(e.MenuItem.HelpString))
			{
				e.ItemHeight = SystemInformation.MenuHeight;

				string txt = e.MenuItem.Caption;
				SizeF siz = e.Graphics.MeasureString(txt, SystemInformation.MenuFont);
				e.ItemWidth = (int) siz.Width;
			}
		}
		/// <summary>
		/// On Draw Menu Item
		/// </summary>
		/// <param name="e">The Event Args</param>
		public static void OnDrawMenuItem(NSEDrawItemEventArgs e)
		{
			// The caption is measured in e.Font, the font it is drawn with, so the vertical
			// centring below matches the drawn text.
			string txt = e.MenuItem.Caption;
			SizeF siz = e.Graphics.MeasureString(txt, e.Font);

			// The whole item rectangle is filled first, with the highlight colour when the item is
			// selected and the plain menu colour otherwise, so each redraw starts on a cleared
			// background.
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
				e.Graphics.FillRectangle(new SolidBrush(SystemColors.MenuHighlight), e.Bounds);
			else
				e.Graphics.FillRectangle(new SolidBrush(SystemColors.Menu), e.Bounds);

			Bitmap bmp;
			// The bitmap is found by the item's help string and centred vertically at the left
			// edge. With a bounds height of 22 and a 16-pixel bitmap, it is drawn 3 pixels below
			// Bounds.Y.
			if (ImageHelper.TryGetBitmap(e.MenuItem.HelpString, out bmp))
				e.Graphics.DrawImage(bmp, e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - bmp.Height)/2);

			// Shifts later drawing on this Graphics 16 pixels right, so the caption starts after
			// the icon column. The transform remains on e.Graphics after this method returns.
			e.Graphics.TranslateTransform(16, 0);
			// Disabled items are drawn in gray. The text is centred with the same formula as the
			// bitmap, using the measured float height.
			e.Graphics.DrawString(txt, e.Font,
				new SolidBrush(e.MenuItem.Enabled ? e.ForeColor : Color.Gray),
				e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - siz.Height)/2);

			last = e.MenuItem.HelpString;
		}
		/// <summary>
		/// On Get Contextmenu Items
		/// </summary>
		/// <param name="e">The Event Args</param>
		/// <param name="item">The Folder Item</param>
		public static void GetMenuItems(GetMenuitemsEventArgs e, SEFolderNode item)
		{
			// A menu is added for a group node in every case, and for other nodes in a group only
			// when the group grants access. Check-out folders and the DrareNor root node also get
			// a menu, and every other node gets none. Nothing is added while the remote side is
			// unreachable.
			if(remoteHelper.CanRemoteConnect)
			{
				try
				{
					if (item.RemoteGroup != null) // is group
					{
						if (item.Type == ItemType.Group)
                            MenuBuilder.Get().AddMenu(e, item);
						else if (item.RemoteGroup.AccessGranted)
                            MenuBuilder.Get().AddMenu(e, item);
					}
					else if (item.Type == ItemType.CheckOutFolder) // is check out folder
                        MenuBuilder.Get().AddMenu(e, item);
					else if (item.Type == ItemType.DrareNor) // is root node
                        MenuBuilder.Get().AddMenu(e, item);
				}
				catch(RemotingException ex)
				{
					// Remoting failures are only logged. Any other failure is shown to the user in
					// an error box.
					LogHelper.WriteLine(ex.ToString(),true);
				}
				catch(Exception ex)
				{
					MessageBoxHelper.ShowError(ex);
				}
			}
		}
		/// <summary>
		/// On Execute Context menu
		/// </summary>
		/// <param name="e">The Event Args</param>
		/// <param name="item">The Folder Item</param>
		public static void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e, NSEItem item)
		{
			if(remoteHelper.CanRemoteConnect)
			{
				try
				{
                    // Items that are not an SEFolderNode reach ExecuteVerb as null.
                    MenuItemActionExecutor.ExecuteVerb(e, item as SEFolderNode);
				}
				catch(RemotingException ex)
				{
					LogHelper.WriteLine(ex.ToString(),true);
				}
				catch(Exception ex)
				{
					MessageBoxHelper.ShowError(ex.ToString());
				}
			}
		}

		#endregion

		#region Deserialize and save

		/// <summary>
		/// On Deserialize child
		/// </summary>
		/// <param name="reader">The Binary Reader</param>
		/// <param name="item">The Folder Item</param>
		public static NSEItem DeserializeChild(BinaryReader reader, SEFolderNode item)
		{
			// Rebuilds one saved child by reading an Int32 item type and, for most types, an Id
			// string. The matching object is then taken from the cache and kept only if it still
			// belongs under item. The method returns null when access is not granted, the type is
			// unknown, the object is missing or moved elsewhere, or an exception is caught.
			NSEItem child = null;
			try
			{
				// Reading happens only inside a group that grants access, or inside a check-out
				// folder. Otherwise nothing is read from the stream.
				if ((item.RemoteGroup != null && item.RemoteGroup.AccessGranted) || item.Type == ItemType.CheckOutFolder)
				{
					var type = (ItemType)reader.ReadInt32();
					Guid id;

					// Under a History node a Release is accepted whenever its remote document and
					// remote release exist, with no parent Id check.
					if(item.Type == ItemType.History && type == ItemType.Release) // History special
					{
						id = new Guid(reader.ReadString());
						var release = ocm.GetExplorerObject(id, ItemType.Release, false) as SERelease;
						if(release!=null && release.RemoteDocument!=null && release.RemoteRelease!=null)
							child = release;
					}
					else
					{
						switch (type)
						{
							case ItemType.Document: // Documents
								id = new Guid(reader.ReadString());
								var document = ocm.GetExplorerObject(id, ItemType.Document, false) as SEDocument;
								// The cached document is kept only if its remote FolderId still
								// equals this folder's Id. A document saved under folder X that
								// has since moved to Y is therefore dropped when X is rebuilt.
								if (document != null && document.RemoteDocument!=null && document.RemoteDocument.FolderId == item.Id)
								{
									child = document;
								}
								break;

							case ItemType.Folder: // Folders
								id = new Guid(reader.ReadString());
								var folder = ocm.GetExplorerObject(id, ItemType.Folder, false) as SEFolder;
								// Folders are matched the same way as documents, on the remote
								// ParentId.
								if (folder != null && folder.RemoteFolder!=null && folder.RemoteFolder.ParentId == item.Id)
								{
									child = folder;
								}
								break;

							case ItemType.CheckOutFolder: // Check out
								id = new Guid(reader.ReadString());
								var co = ocm.GetExplorerObject(id, ItemType.CheckOutFolder, false) as SECheckOutDocFolder;
								if (co != null) child = co;
								break;

							case ItemType.MessageNode: // Message Node
								// A message node stores its text in place of an Id, and a new
								// SEMessageFolder is built from that text instead of being looked
								// up in the cache.
								var msg = reader.ReadString();
								child = new SEMessageFolder(msg);
								break;
							case ItemType.History: // History
								id = new Guid(reader.ReadString());
								var hist = ocm.GetExplorerObject(id, ItemType.History, false) as SEHistory;
								if(hist!=null && hist.RemoteDocument!=null && hist.RemoteDocument.FolderId == item.Id) child = hist;
								break;
							
							case ItemType.RecycleBin: // Recycle Bin
								id = new Guid(reader.ReadString());
								// The recycle bin is taken with no ownership check, so child is
								// null if the bin is not cached.
								var rb = ocm.GetExplorerObject(id, ItemType.RecycleBin, false) as SERecycleBin;
								child = rb;
								break;

							case ItemType.RecycleFolder: // Recycle folder
								id = new Guid(reader.ReadString());
								var rfolder = ocm.GetExplorerObject(id, ItemType.RecycleFolder, false) as SEFolder;
								// Recycled folders and documents are kept only when their remote
								// parent is this node.
								if (rfolder != null && rfolder.RemoteFolder!=null && rfolder.RemoteFolder.ParentId == item.Id) // parent is group folder only
								{
									child = rfolder;
								}
								break;

							case ItemType.RecycleDocument: // Recycle Documents
								id = new Guid(reader.ReadString());
								var rdocument = ocm.GetExplorerObject(id, ItemType.RecycleDocument, false) as SEDocument;
								if (rdocument != null && rdocument.RemoteDocument!=null && rdocument.RemoteDocument.FolderId == item.Id) // parent is group folder only
								{
									child = rdocument;
								}
								break;

							case ItemType.DocumentCheckedOut: // CheckedOut document
								// A checked-out document is accepted only under a CheckOutFolder.
								if(item.Type == ItemType.CheckOutFolder)
								{
									id = new Guid(reader.ReadString());
									var co_document = ocm.GetExplorerObject(id, ItemType.DocumentCheckedOut, false) as SEDocumentCheckedOut;
									if (co_document != null && co_document.RemoteDocument!=null)
									{
										child = co_document;
									}
								}
								break;
						}
					}
				}
			}
			catch (RemotingException)
			{
			}
			catch (Exception e)
			{
				MessageBoxHelper.ShowError(e);
			}
			// Remoting failures are swallowed and other failures shown, and in both cases the
			// child stays null.
			return child;
		}

		#endregion
		#region Delete

		/// <summary>
		/// On Delete
		/// </summary>
		/// <param name="e">The Event Arg</param>
		/// <param name="folderNode">the selected item</param>
		public static bool OnDelete(ExecuteMenuitemsEventArgs e, SEFolderNode folderNode)
		{

			// Inside the recycle bin or a recycle folder, the selection goes to
			// MenuItemActionExecutor.Destroy; everywhere else it goes to DeleteDocumentsFolders.
			// True is returned whenever a node is given, whatever the executor does.
			if (folderNode != null)
			{
				if (folderNode.Type == ItemType.RecycleBin || folderNode.Type == ItemType.RecycleFolder)
					MenuItemActionExecutor.Destroy(e);
				else
					MenuItemActionExecutor.DeleteDocumentsFolders(e, null);
				return true;
			}
			return false;
		}

		#endregion

		#region Folder Event

		private static void FolderMoveList(IRemoteFSChangable group, IRemoteFSChangable sourceFolder, IRemoteFSChangable destinationFolder)
		{
			if(group!=null && sourceFolder!=null && destinationFolder!=null)
			{
				SEFolder explorerParent;
				// A folder whose Id equals the group's Id is the group's top level, so it is
				// cached as the Group node rather than as a Folder. For example, a move out of the
				// group root refreshes the SEGroup node.
				if (sourceFolder.Id == group.Id)
					explorerParent = ocm.GetExplorerObject(group.Id, ItemType.Group, false) as SEFolder;
				else
					explorerParent = ocm.GetExplorerObject(sourceFolder.Id, ItemType.Folder, false) as SEFolder;
				// Only a view that is currently active is refreshed. Inactive or uncached views
				// are left for their next load.
				if (explorerParent != null && explorerParent.IsViewActive) explorerParent.RefreshView();

				SEFolder explorerDest;
				if (destinationFolder.Id == group.Id)
					explorerDest = ocm.GetExplorerObject(group.Id, ItemType.Group, false) as SEFolder;
				else
					explorerDest = ocm.GetExplorerObject(destinationFolder.Id, ItemType.Folder, false) as SEFolder;

				if (explorerDest != null && explorerDest.IsViewActive) explorerDest.RefreshView();
			}
		}

		private static void FolderDeleteList(IRemoteFSChangable group, IRemoteFSChangable folder)
		{
			if(group!=null && folder!=null)
			{
				SEFolderNode explorerParent;
				// Uses the same group-root rule as FolderMoveList: the group's own Id selects the
				// Group node.
				if (folder.Id == group.Id)
					explorerParent = ocm.GetExplorerObject(group.Id, ItemType.Group, false) as SEFolderNode;
				else
					explorerParent = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolderNode;
				if (explorerParent != null && explorerParent.IsViewActive) explorerParent.RefreshView();
			}
		}

		/// <summary>
		/// Folder Destroyed on server
		/// </summary>
		/// <param name="group">The RemoteFSGroup</param>
		/// <param name="folder">The Deleted RemoteFolder</param>
		private static void FolderDestroyed(IRemoteFSChangable group, IRemoteFolder folder)
		{
			// The event is handled only when the folder belongs to the given group.
			if (folder != null && group!=null && folder.GroupId == group.Id)
			{
				var destroyed = ocm.GetExplorerObject(folder.Id, ItemType.RecycleFolder, false) as SEFolder;
				// Empty recycle ancestors are pruned while the recycle entry still exists, and
				// only then is the entry removed from the cache.
				DeleteEmptyRecyleFolder(destroyed);
				ocm.Delete(folder.Id, ItemType.RecycleFolder);
			}
		}
		/// <summary>
		/// Folder Moved
		/// </summary>
		/// <param name="folder">The Remote Folder</param>
		/// <param name="parentFolder">Parent Folder</param>
		/// <param name="fromFolder">From</param>
		private static void FolderMoved(IRemoteFolder folder, IRemoteFSChangable parentFolder, IRemoteFolder fromFolder)
		{
			if (folder != null && parentFolder != null && fromFolder != null)
			{
				// The new parent is looked up before the old node is deleted.
				var parent = ocm.GetExplorerObject(parentFolder.Id, ItemType.Folder, false) as SEFolder;
				// The old node is deleted and then fetched again with true, so the node is
				// re-parented as a fresh entry instead of being moved in place.
				var item = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				if (item != null)
					item.Delete();
				item = ocm.GetExplorerObject(folder.Id, ItemType.Folder, true) as SEFolder;
				if (item != null)
				{
					if (parent != null)
					{
						parent.AddChild(item);
						parent.RefreshView();
					}
					else
					{
						// When the new parent is not cached as a Folder, the group node is looked
						// up by the folder's remote ParentId, which covers a move to the top of a
						// group.
						var group = ocm.GetExplorerObject(folder.ParentId, ItemType.Group, false) as SEGroup;
						if(group!=null)
						{
							group.AddChild(item);
							group.RefreshView();
						}
					}
				}
			}
		}
		/// <summary>
		/// FolderUndeleted
		/// </summary>
		/// <param name="folder">The Remote Folder</param>
		/// <param name="parentFolder">Parent Folder</param>
		private static void FolderUndeleted(IRemoteFSChangable folder, IRemoteFSChangable parentFolder)
		{
			if (folder != null)
			{
				var undeletedFolder = ocm.GetExplorerObject(folder.Id, ItemType.RecycleFolder, false) as SEFolder;
				// The folder leaves the recycle tree first, and FolderCreated then places it back
				// under its parent. If parentFolder is null, FolderCreated does nothing, so the
				// folder only leaves the recycle tree.
				DeleteEmptyRecyleFolder(undeletedFolder);
				ocm.Delete(folder.Id, ItemType.RecycleFolder);
				FolderCreated(folder, parentFolder);
			}
		}
		/// <summary>
		/// FolderDeleted
		/// </summary>
		/// <param name="folder">The Remote Folder</param>
		private static void FolderDeleted(IRemoteFolder folder)
		{
			if (folder != null)
			{
				var seFolder = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				// Nothing happens unless the folder node is cached, and in that case both cache
				// entries are left as they are.
				if (seFolder != null)
				{
					seFolder.Delete();
					// The explorer entry and the remote entry are both removed, so a later lookup
					// cannot return either the stale node or the stale remote object.
					ocm.RemoveExplorerObject(folder.Id, ItemType.Folder);
					ocm.RemoveRemoteFSObject(folder.Id, ItemType.Folder);
					// The recycle bin of the folder's group, keyed by GroupId, is refreshed to
					// show the newly deleted folder.
					var recycle = ocm.GetExplorerObject(folder.GroupId, ItemType.RecycleBin, false) as SERecycleBin;
					if(recycle!=null)
					{
						recycle.RefreshView();
					}
				}
			}
		}
		/// <summary>
		/// FolderDataChanged
		/// </summary>
		/// <param name="folder">The Remote Folder</param>
		private static void FolderDataChanged(IRemoteFSChangable folder)
		{
			if (folder != null)
			{
				// Only the folder node itself is notified; its children are not touched.
				var explorer = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				if (explorer != null)
					explorer.NotifyUpdated();
			}
		}
		/// <summary>
		/// FolderCreated
		/// </summary>
		/// <param name="folder">The Remote Folder</param>
		/// <param name="parentFolder">Parent Folder</param>
		private static void FolderCreated(IRemoteFSChangable folder, IRemoteFSChangable parentFolder)
		{
			if (folder != null && parentFolder != null)
			{
				// The new node is fetched with true before the parent is known, so it is produced
				// even if no parent view takes it.
				var newFolder = ocm.GetExplorerObject(folder.Id, ItemType.Folder, true) as SEFolder;
				// The parent is tried first as a Group node, since a folder at the top of a group
				// has the group as its parent, and then as a Folder.
				var group = ocm.GetExplorerObject(parentFolder.Id, ItemType.Group, false) as SEGroup;
				if (group != null)
				{
					// The child is added only to an active view. A group view is also refreshed,
					// while a folder view only receives the added child.
					if (group.IsViewActive)
					{
						group.AddChild(newFolder);
						group.RefreshView();
					}
				}
				else
				{
					var parentExplorerFolder = ocm.GetExplorerObject(parentFolder.Id, ItemType.Folder, false) as SEFolder;
					if (parentExplorerFolder != null)
					{
						if (parentExplorerFolder.IsViewActive)
						{
							parentExplorerFolder.AddChild(newFolder);
						}
					}
				}
			}
		}

		#endregion

		#region Document Event

		/// <summary>
		/// Document Destroyed, delete recycle children
		/// </summary>
		/// <param name="did"></param>
		private static void DocumentDestroyed(Guid did)
		{
			var destroyedDoc = ocm.GetExplorerObject(did, ItemType.RecycleDocument, false) as SEDocument;
			// Only a cached recycle entry is pruned and removed. An uncached one leaves nothing to
			// do.
			if (destroyedDoc != null)
			{
				DeleteEmptyRecyleFolder(destroyedDoc);
				ocm.Delete(did, ItemType.RecycleDocument);
			}
		}
		/// <summary>
		/// Document Check Out Undone
		/// </summary>
		/// <param name="document">The Remote Document</param>
		private static void DocumentUnCheckOut(IRemoteDocument document)
		{
			// Removes the checked-out entry, then notifies the document and the release named by
			// the document's current ReleaseId.
			ocm.Delete(document.Id, ItemType.DocumentCheckedOut);
			ocm.NotifyUpdated(document.Id, ItemType.Document);
			ocm.NotifyUpdated(document.ReleaseId, ItemType.Release);
		}
		private static void NewReleaseValidated(IRemoteRelease release)
		{
			if(release!=null)
			{
				// History nodes are cached under their document's Id, so the release's DocumentId
				// removes the history of the document that owns the new release.
				ocm.Delete(release.DocumentId, ItemType.History);
			}
		}
		/// <summary>
		/// Document Checked Out
		/// </summary>
		/// <param name="document">The Remote Document</param>
		/// <param name="release">The Remote Release</param>
		private static void DocumentCheckOut(IRemoteDocument document, IRemoteFSChangable release)
		{
			if (document != null && release!=null)
			{
				// The release and the document are notified first, so both show their checked-out
				// state.
				ocm.NotifyUpdated(release.Id, ItemType.Release);
				// Notifies the Document with the document id.
				ocm.NotifyUpdated(document.Id, ItemType.Document);

				// The checked-out entry is offered to two check-out folders: the one keyed by the
				// document's folder Id and the one keyed by the empty Guid. Each of these that is
				// cached receives the entry.
				Guid[] locations = new Guid[] { document.FolderId, Guid.Empty };
				foreach(var location in locations)
				{
					var co = ocm.GetExplorerObject(location, ItemType.CheckOutFolder, false) as SECheckOutDocFolder;
					if(co!=null)
					{
						var coi = ocm.GetExplorerObject(document.Id, ItemType.DocumentCheckedOut, true) as SEDocumentCheckedOut;
						if(coi!=null) co.AddChild(coi);
					}
				}
			}
		}
		/// <summary>
		/// Release Modified
		/// </summary>
		/// <param name="release">The Release</param>
		private static void ReleaseChanged(IRemoteFSChangable release)
		{
			if (release != null)
			{
				var e = ocm.GetExplorerObject(release.Id, ItemType.Release, false) as SERelease;
				// Releases marked deleted on the remote side are not notified.
				if (e != null && !e.RemoteRelease.IsDelete) e.NotifyUpdated();
			}
		}

		private static void ReleaseDeleted(IRemoteRelease release)
		{
			if (release != null)
			{
				var e = ocm.GetExplorerObject(release.Id, ItemType.Release, false) as SERelease;
				if (e != null) e.Delete();
				// The history node is refreshed and notified by DocumentId even if the release
				// itself was not cached.
				ocm.RefreshView(release.DocumentId, ItemType.History);
				ocm.NotifyUpdated(release.DocumentId, ItemType.History);
			}
		}
		/// <summary>
		/// Document Checkin
		/// </summary>
		/// <param name="document">The Remote Document</param>
		/// <param name="release">The Remote Release</param>
		private static void DocumentCheckIn(IRemoteFSChangable document, IRemoteRelease release)
		{
			if (document != null && release!=null)
			{
				// A new release is added only to a history node that is already cached. Without
				// one, the release is not created here.
				var history = ocm.GetExplorerObject(document.Id, ItemType.History, false) as SEHistory;
				if(history!=null)
				{
					SERelease newRelease = ocm.GetExplorerObject(release.Id, ItemType.Release, true) as SERelease;
					if(newRelease!=null) history.AddChild(newRelease);
				}

				// After check-in the checked-out entry is removed and the document is notified,
				// whether or not a history node was found.
				ocm.Delete(document.Id, ItemType.DocumentCheckedOut);
				ocm.NotifyUpdated(document.Id, ItemType.Document);
			}
		}
		/// <summary>
		/// Document Deleted
		/// </summary>
		/// <param name="document">The Remote Document</param>
		private static void DocumentDeleted(IRemoteDocument document)
		{
			if (document != null)
			{
				SEDocument explorerDoc = ocm.GetExplorerObject(document.Id, ItemType.Document, false) as SEDocument;
				if (explorerDoc != null)
				{
					// The active-view checks below mean the history node is removed only while it
					// is shown, and the recycle entry is added only to a bin that is shown.
					ocm.Delete(explorerDoc);

					var history = ocm.GetExplorerObject(document.Id, ItemType.History, false) as SEHistory;
					if(history!=null && history.IsViewActive)
						ocm.Delete(history);

					// The bin is looked up by the document's GroupId, the same key used for
					// recycle bins elsewhere in this class.
					var recycle = ocm.GetExplorerObject(document.GroupId, ItemType.RecycleBin, false) as SERecycleBin;
					if (recycle != null && recycle.IsViewActive)
					{
						var newdoc = ocm.GetExplorerObject(document.Id, ItemType.RecycleDocument, true) as SEDocument;
						recycle.AddChild(newdoc);
					}
				}
			}
		}
		/// <summary>
		/// Document Created
		/// </summary>
		/// <param name="folder">The Folder</param>
		/// <param name="document">The Remote Document</param>
		private static void DocumentCreated(IRemoteFSChangable folder, IRemoteDocument document)
		{
			if (folder != null && document != null)
			{
				// The parent is tried first as a Folder and then as a Group, because the folder Id
				// of a top-level document is the group's Id.
				var explorerFolder = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				var doc = ocm.GetExplorerObject(document.Id, ItemType.Document, true) as SEDocument;
				if (doc != null)
				{
					if (explorerFolder != null)
						explorerFolder.AddChild(doc);
					else
					{
						var group = ocm.GetExplorerObject(folder.Id, ItemType.Group, false) as SEGroup;
						if (group != null)
							group.AddChild(doc);
					}

					// document created from the shell temp directory: start renaming and remove the temp file
					if(document.FullPath.StartsWith(GlobalService.ShellTempDirectory, StringComparison.InvariantCultureIgnoreCase))
					{
						// Once the document is added, label editing starts on it. The local temp
						// file is then made writable and deleted through FileHelper, but only if
						// it still exists. For instance, a path under the shell temp directory
						// matches in any letter case.
						doc.BeginLabelEdit();

						if(System.IO.File.Exists(document.FullPath))
						{
							FileHelper.SetReadWrite(document.FullPath);
							FileHelper.SecureFileDelete(document.FullPath);
						}
					}
				}
			}
		}

		/// <summary>
		/// Document Changed
		/// </summary>
		/// <param name="file">The Remote Document</param>
		/// <param name="rid">The Release Id</param>
		private static void DocumentChanged(IRemoteFSChangable file, Guid rid)
		{
			if (file != null)
			{
				// The checked-out entry is handled only while its parent folder's view is active.
				SEDocumentCheckedOut explorerDoc = ocm.GetExplorerObject(file.Id, ItemType.DocumentCheckedOut, false) as SEDocumentCheckedOut;
				SEFolderNode explorerFolder;
				if (explorerDoc != null && (explorerFolder = explorerDoc.ParentSEFolder as SEFolderNode) != null)
				{
					if (explorerFolder.IsViewActive)
					{
						// When the remote document exists and is no longer checked out locally,
						// the entry is removed. Otherwise, including when RemoteDocument is null,
						// the entry is only notified.
						if (explorerDoc.RemoteDocument != null && !explorerDoc.RemoteDocument.IsLocalCheckOut)
						{
							ocm.Delete(file.Id, ItemType.DocumentCheckedOut);
						}
						else
							explorerDoc.NotifyUpdated();
					}
				}
				// The document node is notified only when its parent is an SEFolderNode with an
				// active view.
				SEDocument doc = ocm.GetExplorerObject(file.Id, ItemType.Document, false) as SEDocument;
				if (doc != null && (explorerFolder = doc.ParentSEFolder as SEFolderNode) != null)
				{
					if (explorerFolder.IsViewActive)
						doc.NotifyUpdated();
				}

				// The release named by rid is notified whenever it is cached, whatever the
				// document and folder checks found.
				SERelease release = ocm.GetExplorerObject(rid, ItemType.Release, false) as SERelease;
				if (release != null)
					release.NotifyUpdated();
			}
		}

		/// <summary>
		/// Document Moved
		/// </summary>
		/// <param name="document">The Remote Document</param>
		/// <param name="folder">The Remote Folder</param>
		/// <param name="fromFolder">The From Folder</param>
		private static void DocumentMoved(IRemoteFSChangable document, IRemoteFSChangable folder, IRemoteFolder fromFolder)
		{
			if (folder != null && document != null && fromFolder != null)
			{
				// The old node is deleted only when its parent is an SEFolderNode. It is then
				// fetched again with true for the destination.
				SEDocument seDoc = ocm.GetExplorerObject(document.Id, ItemType.Document, false) as SEDocument;
				if(seDoc!=null)
				{
					var seFolderDoc = seDoc.ParentFolder as SEFolderNode;
					if(seFolderDoc!=null) ocm.Delete(seDoc);
				}
				seDoc = ocm.GetExplorerObject(document.Id, ItemType.Document, true) as SEDocument;

				// The destination is tried as a Folder, then as a Group, and the view that
				// receives the document is refreshed.
				SEFolder seFolder = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				if (seFolder != null)
				{
					// seDoc is taken from the cache, created there if it was missing.
					seFolder.AddChild(seDoc);
					seFolder.RefreshView();
				}
				else
				{
					//In this case folder is a Group
					var seGroup = ocm.GetExplorerObject(folder.Id, ItemType.Group, false) as SEGroup;
					if (seGroup != null)
					{
						seGroup.AddChild(seDoc);
						seGroup.RefreshView();
					}
				}
			}
		}
		/// <summary>
		/// Document Undeleted
		/// </summary>
		/// <param name="document">The Document</param>
		/// <param name="folder">The Folder</param>
		private static void DocumentUndeleted(IRemoteFSChangable document, IRemoteFSChangable folder)
		{
			if (document != null && folder != null)
			{
				// Empty recycle ancestors are pruned while the recycle entry still exists, and
				// then the entry is removed.
				var undeletedDoc = ocm.GetExplorerObject(document.Id, ItemType.RecycleDocument, false) as SEDocument;
				DeleteEmptyRecyleFolder(undeletedDoc);
				ocm.Delete(document.Id, ItemType.RecycleDocument);
				
				// The document node is fetched with true and added to the cached Folder or,
				// failing that, to the Group. Unlike DocumentMoved, no view is refreshed here.
				var doc = ocm.GetExplorerObject(document.Id, ItemType.Document, true) as SEDocument;
				var seFolder = ocm.GetExplorerObject(folder.Id, ItemType.Folder, false) as SEFolder;
				if (seFolder != null)
					seFolder.AddChild(doc);
				else
				{
					//In this case folder is a Group
					var seGroup = ocm.GetExplorerObject(folder.Id, ItemType.Group, false) as SEGroup;
					if (seGroup != null)
						seGroup.AddChild(doc);
				}
			}
		}

		#endregion

		/// <summary>
		/// The cache manager is obtained once, when the type is initialised, and every handler in
		/// this class shares it.
		/// </summary>
		private static readonly ObjectCacheManager ocm = ObjectCacheManager.Get();

		/// <summary>
		/// Also returned by the PeerService and GlobalService properties, so this one instance
		/// serves the peer, global and remote calls.
		/// </summary>
		private static readonly SERemoteHelper remoteHelper = SERemoteHelper.Get();

		/// <summary>
		/// Help string of the last drawn menu item
		/// </summary>
		private static string last = string.Empty;
	}
}
