/*
 * Wraps one received instant message as a list node that can be deleted or answered. Read-only
 * properties pass through to the wrapped message. The peer service and prompt factory are taken
 * from PMZalreTix.Root when the node is built. ExecuteVerb sends Delete and AnswerMessage to
 * private loops over the selected nodes, acting on each node that is a PMMessage. The menus offer
 * exactly those two verbs, with answering disabled for messages sent by the local peer.
 */
using ZalreTix.Client.UIAdapters;
using System;
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Localization;


namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Logic for <see cref="XInstantMessage"/> objects.
    /// </summary>
    public class PMMessage : PMObject
    {
        /// <summary>
        /// Return string presenting of <see cref="PMMessage"/> object.
        /// </summary>
        public override string ToString()
        {
            // The receive date is formatted as day/month/year with the time of day dropped,
            // followed by a space and the content. The slashes become the current culture's date
            // separator.
            return string.Format("{0:dd/MM/yyyy} {1}",
                                 message.DateReceive,
                                 message.Content);
        }


        #region Fields

        private readonly XInstantMessage message;
        private readonly IXPeerService peerService;
        private readonly PromptFactory promptFactory;

        #endregion



        #region Constructors

        /// <summary>
        /// Create new instance of <see cref="PMMessage"/> class and wrap <see cref="XInstantMessage"/> object.
        /// </summary>
        internal PMMessage(XInstantMessage message)
        {
            // A null message throws before any service is read.
            if (message == null)
                throw new ArgumentNullException("message");

            // Services are read from PMZalreTix.Root here, so PMZalreTix.Root must be set up
            // before any message node is built.
            promptFactory = PMZalreTix.Root.PromptFactory;
            peerService = PMZalreTix.Root.PeerService;
            this.message = message;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Date when message received.
        /// </summary>
        public DateTime DateReceived
        {
            get { return message.DateReceive; }
        }

        /// <summary>
        /// Message content.
        /// </summary>
        public string Content
        {
            get { return message.Content; }
        }

        public bool Processed
        {
            get { return message.Processed; }
        }


        public Guid ToId
        {
            get { return message.ToId; }
        }

        public Guid FromId
        {
            get { return message.FromId; }
        }

        public override Guid GroupId
        {
            get { return message.GroupId; }
        }

        
        #endregion


        #region Methods

        /// <summary>
        /// Deletes through the peer service by each message node's id. Nodes of other types in the
        /// selection are ignored, and this instance's own message is deleted only if it is in the
        /// list.
        /// </summary>
        private void DeleteMessages(IEnumerable<IPMObject> nodes)
        {
            foreach (IPMObject node in nodes)
            {
                PMMessage message = node as PMMessage;

                if (message != null)
                {
                    peerService.DeleteMessage(message.Id);
                }
            }
        }

        private void AnswerMessages(IEnumerable<IPMObject> nodes, object state)
        {
            foreach (IPMObject node in nodes)
            {
                // This local variable hides the field, so message.message below is the selected
                // node's wrapped message, not this node's.
                PMMessage message = node as PMMessage;

                if (message != null)
                {
                    string title = LocalizedString.Get("msg_title");
                    // The dialog header ends with the receive time, converted to local time, in
                    // brackets.
                    string info = " (" + message.message.DateReceive.ToLocalTime().ToString() + ")";
                    // An empty sender id uses ?? as the sender in the localized template instead
                    // of looking up a peer.
                    if (message.message.FromId != Guid.Empty)
                    {
                        // The loaded peer object itself is passed as the template's argument.
                        XPeer peer = peerService.LoadPeerById(message.message.FromId);
                        info = LocalizedString.Get("msg_from_title", peer) + info;
                    }
                    else
                    {
                        info = LocalizedString.Get("msg_from_title", "??") + info;
                    }
                    PromptMessage prompt = promptFactory.CreateAnswerMessage(title, info, message.message);

                    // One dialog is shown per selected message, one after another. A result of 0
                    // sends the typed text to that message's sender; any other result sends
                    // nothing.
                    int result = prompt.ShowDialog(state);

                    if (result == 0)
                        peerService.SendMessage(message.message.FromId, prompt.InputText);
                }
            }
        }

        #endregion Methods


        #region IPMObject Members

        public override Guid ParentId
        {
            get { return Guid.Empty; }
        }


        public override bool Rename(string newName)
        {
            throw new NotImplementedException();
        }

        public override bool IsDeleted
        {
            get
            {
                return message.IsDeleted;
            }
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            // Returns null, not an empty sequence; UseListGrouping is false for messages.
            return null;
        }

        public override bool UseListGrouping
        {
            get { return false; }
        }



        public override string Description
        {
            get { return string.Empty; }
        }


        public override IXObject Object
        {
            get { return message; }
        }

        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            // Double-click opens the standard view rather than a custom one. Only these three
            // attributes are answered, and every other attribute gives false.
            switch (attribute)
            {
                case SEItemAttribute.OpenViewOnDoubleClick:
                    return true;
                case SEItemAttribute.CustomViewOnDoubleClick:
                    return false;
                case SEItemAttribute.CanDelete:
                    return true;

            }
            return false;
        }

        public override string Name
        {
            get { return string.Empty; }
        }


        public override string RealName
        {
            get { return Name; }
        }


        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            switch (verb)
            {
                case PMMenuVerb.Delete:
                    DeleteMessages(nodes);
                    break;

                case PMMenuVerb.AnswerMessage:
                    AnswerMessages(nodes, state);
                    break;

                // Verbs other than Delete and AnswerMessage throw; these two are the only verbs
                // GetMenus offers.
                default:
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Get context menus of node
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            return GetMenus();
        }


        /// <summary>
        /// 获得动态菜单
        /// </summary>
        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            return GetMenus();
        }


        public override PMIconInfo IconInfo
        {
            get
            {
                IconName icon;
                // Processed messages show the Messages icon, and unprocessed ones show the
                // closed-message icon.
                if (message.Processed)
                    icon = IconName.Messages;
                else
                    icon = IconName.MessageClosed;

                return new PMIconInfo(icon);
            }
        }


        public override bool CanDelete
        {
            get { return true; }
        }


        public override string InfoTip
        {
            // The tooltip shows the full message text.
            get { return message.Content; }
        }


        public override Guid Id
        {
            get { return message.Id; }
        }

        public override bool Browsable
        {
            get
            {
                return false;
            }
        }

        public override string ListGroupName
        {
            get
            {
                return string.Empty;
            }
        }



        public override string FullPath
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool IsFolder
        {
            get { return false; }
        }

        #endregion


        #region private methods

        private PMMenusCollection GetMenus()
        {
            PMMenusCollection menus = new PMMenusCollection();

            // The local peer is looked up on every menu build. Answer is disabled for a message
            // whose sender is the local peer, while Delete is always enabled.
            Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;

            PMMenu menu = new PMMenu("Menu.Del.Msg", PMMenuVerb.Delete) { Enabled = true };
            menus.Add(menu);
            menu = new PMMenu("Menu.Answer.Msg", PMMenuVerb.AnswerMessage) { Enabled = (FromId != localPeerId) };
            menus.Add(menu);
            return menus;
        }

        #endregion private methods

        public override void Dispose()
        {
        }
    }
}
