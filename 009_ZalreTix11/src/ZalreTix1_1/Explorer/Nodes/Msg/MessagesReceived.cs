/*
 * Folder listing the messages the local peer has received, with one MessageNode per message
 * returned by the local peer's received-message query. Name runs the same query again to show a
 * count in the title, so the count and the children come from separate calls. IsValidChild accepts
 * only message nodes whose sender is not the local peer, and that rule is what separates this
 * folder from the sent folder. The right view is the shared sent/received message list, titled
 * with the same localized key as the folder name.
 */
using System.Collections.Generic;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;

using ZalreTix1_1.UI.Views;


namespace ZalreTix1_1.Explorer.Nodes.Msg
{
	class MessagesReceived:UIItemFolder
	{
		public override Com.EltaNex.Common.UI.NextUI.UIColumnProperty GetColumnProperty(Com.EltaNex.Common.UI.NextUI.UIColumnType colType)
		{
			UIColumnProperty colProperty = new UIColumnProperty();
			// Every column is centred. Only the content and date columns get fixed widths, 380 and
			// 70; the others keep whatever width a new UIColumnProperty starts with.
			colProperty.TextAlign = HorizontalAlignment.Center;

			if (colType == UIColumnType.MsgContent)
				colProperty.Width = 380;
			else if(colType == UIColumnType.Date)
				colProperty.Width = 70;
			
			return colProperty;
		}
		/// <summary>
		/// 获取节点名称。
		/// </summary>
		/// <value>一个字符串，表示节点名称。</value>
		/// <remarks>可以重载该属性，以改变节点的显示名称。</remarks>
		public override string Name
		{
			get
			{
				// Each read fills a fresh list, so the count is recomputed on every call. With 5
				// received messages the name reads as the localized label followed by " (5)".
				List<IInstantMessage> msgs = new List<IInstantMessage>();
				ExplorerManager.PeerService.Local.FindReceivedMessages(msgs);

				return string.Format("{0} ({1})", LocalizedString.Get("Menu.MsgReceived"), msgs.Count);
			}
		}
		/// <summary>
		/// 返回UI列表项节点所包含的容器或项的类型。
		/// </summary>
		public override IList<UIColumnType> Columns
		{
			// A new list is built on each read, in the order source, target, date, content. These
			// are the columns MessageNode.GetColumnValue fills.
			get { return new List<UIColumnType>(new UIColumnType[] { 
				UIColumnType.MessageSource, 
				UIColumnType.MessageTarget, 
				UIColumnType.Date, 
				UIColumnType.MsgContent}); }
		}

		/// <summary>
		/// 返回节点类型。
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.MessagesReceived; }
		}

		#region 节点子项
		/// <summary>
		/// 获取节点的子项。
		/// </summary>
		/// <param name="childrenType">子项类型。</param>
		/// <returns><see cref="UIItemNode"/>列表。</returns>
		protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
		{
			List<UIItemNode> uiNodes = new List<UIItemNode>();
			
			List<IInstantMessage> msgs = new List<IInstantMessage>();
			// Nodes are rebuilt from the query on every call, and childrenType is not consulted.
			ExplorerManager.PeerService.Local.FindReceivedMessages(msgs);
			foreach (IInstantMessage msg in msgs)
			{
				uiNodes.Add(new MessageNode(msg));
			}

			return uiNodes;
		}
		#endregion

		/// <summary>
		/// 获取指向节点视图对象的<see cref="UIViewProperty"/>对象。
		/// </summary>
		/// <param name="viewName">视图名称。如果该参数为空，则表示创建新视图。</param>
		public override UIViewProperty GetRightView(string viewName)
		{
			return new UIViewProperty(typeof(SESentReceivedMessages), this, null,
				LocalizedString.Get("Menu.MsgReceived"), ImageHelper.GetBitmap("image.Messages"), viewName);
		}

		public override bool IsValidChild(UIItemNode node)
		{
			bool valid = false;
			MessageNode sendUserNode = node as MessageNode;
			if (sendUserNode != null)
			{
				// A node with a null message, or with one sent by the local peer, is rejected.
				if (sendUserNode.InstantMessage != null && sendUserNode.InstantMessage.From != Data.PeerId)
					valid = true;
			}
			return valid;
		}

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Bitmap;
			icon.Argument = "image.Messages";
		}
	}
}
