/*
 * Folder listing the messages the local peer has sent, with one MessageNode built from each result
 * of the local peer's sent-message query. It mirrors the received folder. It uses the same four
 * columns, widths and view type, but its query is different and IsValidChild applies the opposite
 * sender test. Name repeats the sent query to show the current count beside the localized label,
 * so every title read walks the sent messages again.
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
	class MessagesSent:UIItemFolder
	{
		/// <summary>
		/// 返回UI列表项节点所包含的容器或项的类型。
		/// </summary>
		public override IList<UIColumnType> Columns
		{
			// Same column set and order as the received folder, and these are the columns
			// MessageNode.GetColumnValue fills.
			get { return new List<UIColumnType>(new UIColumnType[] { 
				UIColumnType.MessageSource, 
				UIColumnType.MessageTarget, 
				UIColumnType.Date, 
				UIColumnType.MsgContent}); }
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
			// A fresh MessageNode is created for each sent message on every call, whatever
			// childrenType is.
			ExplorerManager.PeerService.Local.FindSentMessages(msgs);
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
				LocalizedString.Get("Menu.MsgSent"), ImageHelper.GetBitmap("image.Messages"), viewName);
		}

		public override bool IsValidChild(UIItemNode node)
		{
			bool valid = false;
			MessageNode sendUserNode = node as MessageNode;
			if (sendUserNode != null)
			{
				// Accepts only message nodes whose sender is the local peer. This is the inverse
				// of the received folder's test, so a message node passes exactly one of the two
				// folders' checks.
				if (sendUserNode.InstantMessage != null && sendUserNode.InstantMessage.From == Data.PeerId)
					valid = true;
			}
			return valid;
		}

		public override Com.EltaNex.Common.UI.NextUI.UIColumnProperty GetColumnProperty(Com.EltaNex.Common.UI.NextUI.UIColumnType colType)
		{
			UIColumnProperty colProperty = new UIColumnProperty();
			// Every column is centred. Content gets width 380 and date gets 70, and the other
			// columns keep the default width.
			colProperty.TextAlign = HorizontalAlignment.Center;

			if (colType == UIColumnType.MsgContent)
				colProperty.Width = 380;
			else if (colType == UIColumnType.Date)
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
				// The count is recomputed on each read. For example, 3 sent messages give the
				// localized label followed by " (3)".
				List<IInstantMessage> msgs = new List<IInstantMessage>();
				ExplorerManager.PeerService.Local.FindSentMessages(msgs);

				return string.Format("{0} ({1})", LocalizedString.Get("Menu.MsgSent"), msgs.Count);
			}
		}
		/// <summary>
		/// 返回节点类型。
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.MessagesSent; }
		}

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Bitmap;
			icon.Argument = "image.Messages";
		}
	}
}
