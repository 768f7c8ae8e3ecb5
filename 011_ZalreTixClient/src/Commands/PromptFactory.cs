using System;
using System.Collections.Generic;
using ZalreTix.Client.Commands.WinForms;
using System.Windows.Forms;
using ZalreTix.Remote.Server;
using ZalreTix.Client.PM;
using ZalreTix.Client.Commands.Terminal;
using Com.EltaNex.Common.Localization;
using System.Diagnostics;
using ZalreTix.Remote.Dto;
using System.Runtime.Remoting;
namespace ZalreTix.Client.Commands
{
    public abstract class PromptFactory
    {
        /// <summary>
        /// Filled only by Create from its appConfig argument, so it stays null on instances built
        /// any other way.
        /// </summary>
        protected IXAppConfigManager configManager;
        public abstract int ShouldAsk(string key, string title, string message, bool okOnly);

        public abstract SelectFileBox CreateOpenFileBox(string defaultExt, string title);

        public abstract SelectFileBox CreateOpenFolderBox(string defaultExt, string title);

        public abstract FileBox CreateSaveBox(string defaultExt, string title);

        public abstract PasswordBox CreatePasswordBox(string message);

        public abstract InfoBox CreateInfoBox(string message, string title, MessageBoxIcon icon, IList<UIButton> buttons);

        public abstract PromptMessage CreatePromptMessage(string title, string message, IList<UIButton> buttons);

        /// <summary>
        /// The cast is needed. Without it, a UIButton[] argument binds back to this params
        /// overload, because an identity conversion beats the conversion to IList. The method would
        /// then call itself forever instead of reaching the abstract overload.
        /// </summary>
        public InfoBox CreateInfoBox(string message, string title, MessageBoxIcon icon, params UIButton[] buttons)
        {
            return CreateInfoBox(message, title, icon, (IList<UIButton>)buttons);
        }

        public PromptMessage CreatePromptMessage(string title, string message, params UIButton[] buttons)
        {
            return CreatePromptMessage(title, message, (IList<UIButton>)buttons);
        }

        public abstract PromptMessage CreateAnswerMessage(string title, string message, XInstantMessage xim);
        public abstract void Print(XDocument document, IXDocumentService service);
        public abstract void ShowIndexError(XIndexNotifyArgs args);
        private ShowInfoBoxDelegate infoBoxDelegate;
        public ShowInfoBoxDelegate InfoBoxDelegate
        {
            get { return infoBoxDelegate; }
            set { infoBoxDelegate = value; }
        }
        private System.Windows.Forms.Control container;
        public System.Windows.Forms.Control Container
        {
            get { return container; }
            set { container = value; }
        }

        /// <summary>
        /// While true, ShowError(Exception, bool) returns 0 without logging or showing anything.
        /// </summary>
        private bool isClosing = false;
        public bool IsClosing
        {
            get { return this.isClosing; }
            set
            {
                this.isClosing = value;
            }
        }

        /// <summary>
        /// An unknown factory type returns null before configManager or Container are assigned. The
        /// two known types get both fields set from the arguments.
        /// </summary>
        public static PromptFactory Create(PromptFactoryType factoryType, IXAppConfigManager appConfig, System.Windows.Forms.Control container)
        {
            PromptFactory result;
            switch (factoryType)
            {
                case PromptFactoryType.Terminal:
                    result = new TerminalPromptFactory();
                    break;

                case PromptFactoryType.WinForms:
                    result = new WindowsPromptFactory();
                    break;

                default:
                    return null;
            }

            result.configManager = appConfig;
            result.Container = container;
            return result;
        }

        public int ShowFirewallBox(object state)
        {
            // The message and title keys are passed as they are, without LocalizedString.Get, and
            // the box has a single button whose label is a key.
            InfoBox ib = this.CreateInfoBox("Message.WindowFirewall.Closed", "se_info", System.Windows.Forms.MessageBoxIcon.Warning, new UIButton[] { new UIButton(string.Empty,"Button.Open.Firewall")});
            return ib.ShowDialog(state);
        }

        /// <summary>
        /// The message is a localization key formatted with args, for example ShowAlert("Some.Key",
        /// null, "a") shows the localized text with "a" filled in. The title stays a key for the
        /// box to resolve.
        /// </summary>
        public int ShowAlert(string message, object state = null, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "Title.MessageBox.Alert", System.Windows.Forms.MessageBoxIcon.Warning, new UIButton[] {UIButton.ButtonOK});
            return ib.ShowDialog(state);
        }

        public int ShowError(string message, object state = null, params string[] args)
        {
            // Traces the raw key before localization, so the log shows the key and not the
            // translated text.
            System.Diagnostics.Trace.WriteLine(string.Format("Error:{0}",message));
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "Title.MessageBox.Error", System.Windows.Forms.MessageBoxIcon.Error, new UIButton[] {UIButton.ButtonOK});
            return ib.ShowDialog(state);
        }

        public int ShowInfo(string message, object state = null, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "Title.MessageBox.Info", System.Windows.Forms.MessageBoxIcon.Asterisk, new UIButton[]{UIButton.ButtonOK});
            return ib.ShowDialog(state);
        }
        public int ShowMessage(string title, string message, object state, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), title, System.Windows.Forms.MessageBoxIcon.Asterisk, new UIButton[] { UIButton.ButtonOK });
            return ib.ShowDialog(state);
        }

        public int ShowError(Exception ex)
        {
            return this.ShowError(ex,true);
        }

        /// <summary>
        /// The isClosing check comes first, so nothing is traced during shutdown. A
        /// RemotingException is traced but never shown. With details, ex.ToString() (type, message
        /// and stack trace) is shown, otherwise only ex.Message. Either text goes through
        /// LocalizedString.Get as the message, with no args.
        /// </summary>
        public int ShowError(Exception ex,bool details)
        {
            if (isClosing)
                return 0;
            Trace.WriteLine(ex.ToString());
            if (ex is RemotingException)
            {
                return 0;
            }

            if (details)
                return ShowError(ex.ToString(), null);

            return ShowError(ex.Message, null);
        }

        /// <summary>
        /// Yes is button 0 and No is button 1. With the terminal box, which returns the chosen
        /// index, typing 0 confirms.
        /// </summary>
        public int AskConfirm(string message, object state = null, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "se_confirm", System.Windows.Forms.MessageBoxIcon.Question, new UIButton[]{UIButton.ButtonYes0, UIButton.ButtonNo0});
            return ib.ShowDialog(state);
        }

        /// <summary>
        /// Same title and icon as the other AskConfirm, but the caller chooses the buttons, so the
        /// meaning of the returned value follows their order.
        /// </summary>
        public int AskConfirm(string message, object state, IList<UIButton> buttons, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "se_confirm", System.Windows.Forms.MessageBoxIcon.Question, buttons);
            return ib.ShowDialog(state);

        }

        /// <summary>
        /// Reverses AskConfirm's order: No is 0 and Yes is 1, so a caller checking for 0 treats the
        /// first button, No, as the answer.
        /// </summary>
        public int AskConfirm2(string message, object state = null, params string[] args)
        {
            InfoBox ib = this.CreateInfoBox(LocalizedString.Get(message, args), "se_confirm", System.Windows.Forms.MessageBoxIcon.Question, new UIButton[]{UIButton.ButtonNo0, UIButton.ButtonYes0});
            return ib.ShowDialog(state);
        }

        /// <summary>
        /// Builds the box without showing it. OK is index 0 and Cancel index 1, and the title and
        /// message are left as keys.
        /// </summary>
        public PromptMessage AcceptationMessage()
        {
            List<UIButton> buttons = new List<UIButton>()
                                {
                                    UIButton.ButtonOK,
                                    UIButton.ButtonCancel
                                };

            PromptMessage prompt = this.CreatePromptMessage("MessageBox_title", "Message.SendAcceptRequest", buttons);
            return prompt;
        }

        public PromptMessage CreateAnswerMessage(XInstantMessage im, IXPeerService peerService)
        {
            string title = LocalizedString.Get("msg_title");
            // The body starts as the receive time converted to local time in parentheses. The
            // sender line is then put in front of it.
            string body = " ("+im.DateReceive.ToLocalTime().ToString()+")";
            // Guid.Empty means no sender id, so "??" stands in for the name. Otherwise the peer is
            // looked up by id and its Name is used. For example, a sender named Bob gives the
            // localized "msg_from_title" text with Bob, followed by " (local time)".
            if (im.FromId != System.Guid.Empty)
            {
                XPeer peer = peerService.LoadPeerById(im.FromId);
                body = LocalizedString.Get("msg_from_title", peer.Name)+ body;
            }
            else
            {
                body = LocalizedString.Get("msg_from_title", "??") +body;
            }
            return this.CreateAnswerMessage(title,body,im);
        }

        public abstract void ShowHistoryIndexError();
        public abstract RenameBox CreateRenameForm(string path, XFolder folder, bool isDocument);
    }
}
