/*
 * Explorer node for the local user's profile, with a fixed localized name, the profile image and a
 * user view bound to the local peer taken from the peer service.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.UI.Views;

using Com.EltaNex.UI;


namespace ZalreTix1_1.Explorer.Nodes
{
	/// <summary>
	/// 配置文件节点
	/// </summary>
	public class ProfilNode : UIItemNode
	{
		/// <summary>
		/// 获取节点名称。
		/// </summary>
		/// <value>一个字符串，表示节点名称。</value>
		/// <remarks>可以重载该属性，以改变节点的显示名称。</remarks>
		public override string Name
		{
			get
			{
				return LocalizedString.Get("profile_node");
			}
		}

		public override UIViewProperty GetRightView(string viewName)
		{
			// The local peer is passed as the view's data object, so the view shows the current
			// user and not an object held by this node.
			return new UIViewProperty(typeof(SEUserView), this,
				ExplorerManager.PeerService.Local, LocalizedString.Get("profile_node"),viewName);
		}

		public override NodeType NodeType
		{
			get
			{
				return NodeType.Profile;
			}
		}

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Bitmap;
			icon.Argument = "image.Profile";
		}

		public override bool SupportAttribute(UIItemAttribute attribute)
		{
			switch (attribute)
			{
				// Moving is allowed explicitly, and every other attribute is left to the base
				// class.
				case UIItemAttribute.CanMove:
					return true;
				default:
					return base.SupportAttribute(attribute);
			}
		}
	}
}
