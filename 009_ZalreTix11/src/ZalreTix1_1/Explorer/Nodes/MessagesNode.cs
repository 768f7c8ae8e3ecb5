/*
 * Explorer folder for messages with two fixed children, the received and the sent folders, created
 * once with the node and returned on every child request. It accepts as children those two folders
 * and any message node whose message did not come from the local peer. Its right pane always shows
 * the received messages.
 */
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.UI;
using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix1_1.Explorer.Nodes
{
    public class MessagesNode : UIItemFolder
    {
        public override string Name
        {
            get { return LocalizedString.Get("msgs_node"); }
        }

        public override NodeType NodeType { get { return NodeType.Messages; } }

        public override string GetInfoTip()
        {
            return Name;
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            icon.IconType = IconType.ImageResId;
            icon.Argument = "image.Messages";
        }

        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            switch (attribute)
            {
                case UIItemAttribute.Groupable:
                case UIItemAttribute.Copiable:
                case UIItemAttribute.Pastable:
                    return true;
                default:
                    return base.SupportAttribute(attribute);
            }
        }

        /// <summary>
        /// No items are added to the context menu.
        /// </summary>
        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> otherNodes)
        {
        }

        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            List<UIItemNode> children = new List<UIItemNode>();

            // The same two instances are returned each time, received first.
            children.Add(m_messagesReceived);
            children.Add(m_messagesSent);

            return (children);
        }

        public override bool IsValidChild(UIItemNode node)
        {
            bool valid = false;

            if (node is Msg.MessagesReceived || node is Msg.MessagesSent)
                valid = true;
            else
            {
                Msg.MessageNode m = node as Msg.MessageNode;
                if (m != null)
                {
                    // Messages sent by the local peer are refused, and so is a message node
                    // without a message.
                    if (m.InstantMessage != null && m.InstantMessage.From != Data.PeerId)
                        valid = true;
                }
            }

            return valid;
        }

        public override UIViewProperty GetRightView(string viewName)
        {
            // The received folder is the pane's subject whatever view name is asked for; the name
            // is only passed through.
            return (new UIViewProperty(
                    typeof(SESentReceivedMessages),
                    m_messagesReceived,
                    null,
                    LocalizedString.Get("Menu.MsgReceived"),
                    Com.EltaNex.UI.ImageHelper.GetBitmap("image.Messages"),
                    viewName
                    ));
        }

        /// <summary>
        /// Built once per node and kept for its lifetime, so the children and the right view share
        /// these instances.
        /// </summary>
        private readonly Msg.MessagesReceived m_messagesReceived = new Msg.MessagesReceived();
        private readonly Msg.MessagesSent m_messagesSent = new Msg.MessagesSent();
    }
}
