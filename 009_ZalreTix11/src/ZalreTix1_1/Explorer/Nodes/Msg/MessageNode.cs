/*
 * Wraps one instant message as an explorer node, supplying its list columns, icon, info tip,
 * detail view and the delete and reply commands. The message folders create one node per message.
 * GetContextMenu and GetDynamicMenus both fill their menus through AddMenus, and the verbs those
 * menus carry come back through ExecuteVerb, which sends deletion to Delete and replies to the
 * user logic. Sender and target names are looked up through the peer service each time a column or
 * view title is asked for, and the group service is also tried for the target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.UI.NextUI;

using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.UI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.GroupService;
using UILogic;

namespace ZalreTix1_1.Explorer.Nodes.Msg
{
	class MessageNode:UIItemNode
	{
		/// <summary>
		/// 构造一个指定消息节点。
		/// </summary>
		/// <param name="msg">指定消息。</param>
		/// <exception cref="ArgumentException">如果指定 msg 参数不是 <see cref="IInstantMessage"/>的对象，则抛出此异常。</exception>
		public MessageNode(ISEObject msg)
			: base(msg)
		{
			// Rejecting any other object type here is what lets the InstantMessage property cast
			// without a check.
			if (!(msg is IInstantMessage))
				throw new ArgumentException("msg parameter must be of type IInstantMessage", "msg");
		}

		/// <summary>
		/// 返回节点所代表的消息对象。
		/// </summary>
		public IInstantMessage InstantMessage
		{
			get { return (IInstantMessage)Object; }
		}
		#region UIItemNode 成员
		/// <summary>
		/// 返回节点类型。
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.InstantMessage; }
		}

		#region AttributeMethod
		
		/// <summary>
		/// 判断属性是否支持。
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		public override bool SupportAttribute(UIItemAttribute attribute)
		{
			// Starts from the base answer so that attributes not listed below keep the base
			// behaviour. CanDelete and CanCopy are forced to true and CanRename to false, whatever
			// the base returned.
			bool support = base.SupportAttribute(attribute);
			switch (attribute)
			{
				case UIItemAttribute.CanDelete:
					support = true;
					break;
				case UIItemAttribute.CanCopy:
					support = true;
					break;
				case UIItemAttribute.CanRename:
					support = false;
					break;

				default:
					break;
			}
			return support;
		}

		/// <summary>
		/// 获取关于节点内容的信息提示。
		/// </summary>
		/// <returns>返回关于节点内容的信息提示。</returns>
		public override string GetInfoTip()
		{
			return InstantMessage.Content;
		}
		#endregion

		public override UIViewProperty GetRightView(string viewName)
		{
			// The sender may not resolve to a peer; the view title then shows "???" in place of a
			// name.
			IPeer peer = ExplorerManager.PeerService.LoadPeerById(InstantMessage.From);

			return new UIViewProperty(typeof(SEInstantMessageView), this, null, LocalizedString.Get("msg_from_title", peer != null ? peer.Name : "???"),
				ImageHelper.GetBitmap("image.Messages"), viewName);
		}

		/// <summary>
		/// 获取指定节点所自带的快捷菜单。
		/// </summary>
		/// <param name="menu">添加菜单项的菜单容器。</param>
		/// <remarks>此方法须将菜单项添加到<paramref name="menu"/>。</remarks>
		public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
		{
			// Shares AddMenus with GetDynamicMenus so the context menu and the dynamic menu offer
			// the same entries.
			AddMenus(menu, nodes);
		}
		#endregion

		/// <summary>
		/// 获取节点的动态菜单，该方法是依照节点的一系列状态提供动态菜单。
		/// </summary>
		/// <param name="nodes">获取动态菜单的节点集合。</param>
		/// <returns>返回用于创建菜单的菜单容器。如果节点无动态菜单，则返回空。</returns>
		public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
		{
			UIMenuItem menu = new UIMenuItem();
			AddMenus(menu,nodes);
			return menu;
		}

		private static void AddMenus(UIMenuItem menu, IList<UIItemNode> nodes)
		{
			// A null or empty selection, or one whose first entry is not a MessageNode, leaves the
			// menu untouched.
			if(nodes!= null && nodes.Count>0)
			{
				MessageNode firstMessageNode = nodes[0] as MessageNode;
				if(firstMessageNode != null)
				{


					UIMenuItem Del_Message = menu.Add("Menu.Del.Msg",UIMenuItemVerb.DeleteNode);
					UIMenuItem Reply_Message = menu.Add("Menu.Answer.Msg",UIMenuItemVerb.ReplyMessage);

					// Reply is hidden for a message the local peer sent itself and for any
					// multi-selection. For example, two selected received messages give Count 2,
					// so only Delete stays visible.
					Reply_Message.Visible = (firstMessageNode.InstantMessage.From != Data.PeerId && nodes.Count == 1);
				}
			}
		}


		/// <summary>
		/// 处理点击菜单或工具栏按钮的消息。
		/// </summary>
		/// <param name="verb">标识一个命令响应的动词。该动词可以来自菜单、工具栏按钮或快捷键。</param>
		/// <param name="nodes">与命令相关的节点。</param>
		/// <param name="hWnd">窗口句柄，用来作为消息框的父窗口。</param>
		public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
		{
			switch (verb)
			{
				case UIMenuItemVerb.DeleteNode:
					// Deletes the whole selection passed in, not just this node, and passes no
					// owner window.
					this.Delete(nodes,IntPtr.Zero);
					break;

				case UIMenuItemVerb.ReplyMessage:
					// Only the first selected node is replied to, which matches the
					// single-selection rule AddMenus uses to show Reply.
					if(nodes!=null && nodes.Count>0)
					{
						MessageNode firstMessageNode = nodes[0] as MessageNode;
						if(firstMessageNode != null)
						{
							IInstantMessage message = firstMessageNode.InstantMessage;
							if(message != null)
							{
								UILogicSingleton.GetUserLogic().ShowMessage(
									firstMessageNode.InstantMessage, hWnd);
							}

						}
					}
					break;

			
			}
		}

		
		/// <summary>
		/// 删除节点
		/// </summary>
		/// <param name="hWnd">窗口句柄，由于弹出MessageBox时作为Owner</param>
		public override void Delete(IList<UIItemNode> nodes,IntPtr hWnd)
		{
			// nodes must be non-empty because the first entry is read without a check. Its parent
			// is captured before any message is deleted and is the only parent notified at the
			// end.
			UIItemNode	parentNode = nodes[0].Parent;
			
			// 删除消息
			foreach (UIItemNode node in nodes)
			{
				// Entries that are not message nodes are skipped. Each message is deleted through
				// its own Delete and then removed from the UI with UIDelete.
				MessageNode msgNode = node as MessageNode;
				if (msgNode != null)
				{
					msgNode.InstantMessage.Delete();
					msgNode.UIDelete();
				}
			}

			// 通知UI更新
			if (parentNode != null)
				parentNode.NotifyUpdate();
		}

		#region 列属性和列值
		/// <summary>
		/// 获取指定列的值。
		/// </summary>
		/// <param name="column">列对象。</param>
		/// <returns>返回指定列的值。</returns>
		public override object GetColumnValue(UIColumn column)
		{
			// Column types not handled below yield an empty string.
			string columnValue = string.Empty;
			switch (column.ColumnType)
			{
				#region 消息发送者
				case UIColumnType.MessageSource:
				{
					IPeer peer = ExplorerManager.PeerService.LoadPeerById(InstantMessage.From);
					columnValue = (peer == null) ? "????" : peer.Name;
					break;
				}
				#endregion
					
				#region 分享目标
				case UIColumnType.MessageTarget:
				{
					// A message to a single peer shows that peer's name. Otherwise the group is
					// tried and shown through the Title.GroupPane format, and "????" appears when
					// neither resolves.
					IPeer peer = ExplorerManager.PeerService.LoadPeerById(InstantMessage.To);
					if (peer != null)
						columnValue = peer.Name;
					else
					{
						IGroup group = ExplorerManager.GroupService.LoadGroupById(InstantMessage.GroupId);
						if (group != null)
							columnValue = LocalizedString.Get("Title.GroupPane", group.Name);
						else
							columnValue = "????";
					}
					break;
				}
				#endregion

				#region 日期
				case UIColumnType.Date:
				{
					// A message received today shows only its time and an older one only its date.
					// The day comparison uses DateReceive as stored, while the displayed text uses
					// its local-time conversion.
					columnValue = (InstantMessage.DateReceive.Date == TimeManager.Now.Date)
						? InstantMessage.DateReceive.ToLocalTime().ToShortTimeString()
						: InstantMessage.DateReceive.ToLocalTime().ToShortDateString();
					break;
				}
				#endregion

				#region 内容
				case UIColumnType.MsgContent:
					columnValue = InstantMessage.Content;
					break;
				#endregion
			}

			return columnValue;
		}
		#endregion

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Bitmap;
			// Processed messages get "image.Messages" and unprocessed ones "image.Message.Closed".
			if(InstantMessage.Processed)
				icon.Argument = "image.Messages";
			else
				icon.Argument = "image.Message.Closed";
		}
	}
}
