using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using SEInterfaces.MsgBox;

namespace ZalreTix.Client.Windows
{
    /// <summary>
    /// The WinForms prompt factory's message box: an icon, a message and the caller's buttons.
    /// ReturnValue is the index of the button pressed; closing the box counts as the last button.
    /// It is also the client's IEMessageBox (037's MessageBoxHelper, SESrv): ClickResult is the value of
    /// the button pressed, null when the box is closed.
    /// </summary>
    public class InfoBoxForm : FlashableWindow, IEMessageBox
    {
        protected readonly Label messageLabel = new Label();
        protected readonly PictureBox iconBox = new PictureBox();
        protected readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
        private MessageBoxIcon messageIcon;
        private object clickResult;

        public InfoBoxForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 150);
            iconBox.SetBounds(10, 10, 32, 32);
            messageLabel.SetBounds(52, 10, 338, 90);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Height = 36;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            Controls.Add(iconBox);
            Controls.Add(messageLabel);
            Controls.Add(buttonPanel);
        }

        public int ReturnValue { get; protected set; }

        public string Message
        {
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; }
        }

        public MessageBoxIcon MessageIcon
        {
            get { return messageIcon; }
            set
            {
                messageIcon = value;
                Icon icon = value == MessageBoxIcon.Error ? SystemIcons.Error
                          : value == MessageBoxIcon.Warning ? SystemIcons.Warning
                          : value == MessageBoxIcon.Question ? SystemIcons.Question
                          : value == MessageBoxIcon.None ? null : SystemIcons.Information;
                iconBox.Image = icon == null ? null : icon.ToBitmap();
            }
        }

        public void SetButtons(IList<UIButton> buttons)
        {
            buttonPanel.Controls.Clear();
            ReturnValue = buttons == null ? 0 : Math.Max(0, buttons.Count - 1);
            if (buttons == null)
                return;
            // RightToLeft flow: added last to first so the first button stands at the left.
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                int index = i;
                Button button = new Button { Text = LocalizedString.Get(buttons[i].Text), Enabled = buttons[i].Enabled, AutoSize = true };
                button.Click += delegate
                {
                    ReturnValue = index;
                    DialogResult = DialogResult.OK;
                };
                buttonPanel.Controls.Add(button);
                if (buttons[i].IsDefault || (i == 0 && AcceptButton == null))
                    AcceptButton = button;
            }
        }

        public Form CurrentForm
        {
            get { return this; }
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public object ClickResult
        {
            get { return clickResult; }
        }

        /// <summary>
        /// A button of the text given (MessageBoxHelper translates it); the first added stands at the left.
        /// </summary>
        public Button AddButton(string textKey, object clickResult)
        {
            Button button = new Button { Text = textKey, AutoSize = true };
            button.Click += delegate
            {
                this.clickResult = clickResult;
                DialogResult = DialogResult.OK;
            };
            buttonPanel.Controls.Add(button);
            buttonPanel.Controls.SetChildIndex(button, 0);
            if (AcceptButton == null)
                AcceptButton = button;
            return button;
        }

        /// <summary>
        /// No message box of the client is given details.
        /// </summary>
        public Button AddDetailButton(string textKey, IList<string> details)
        {
            throw new NotSupportedException();
        }

        public void DoLayout()
        {
            PerformLayout();
        }
    }

    /// <summary>
    /// The prompt factory's message with a text to type (a request message, a check-in comment);
    /// MaxLength 0 means no limit.
    /// </summary>
    public class MessageEditor : InfoBoxForm
    {
        private readonly TextBox userBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };

        public MessageEditor()
        {
            ClientSize = new Size(400, 220);
            messageLabel.Height = 40;
            userBox.SetBounds(52, 55, 338, 115);
            Controls.Add(userBox);
        }

        public string UserText
        {
            get { return userBox.Text; }
            set { userBox.Text = value; }
        }

        public int MaxLength
        {
            get { return userBox.MaxLength == 32767 ? 0 : userBox.MaxLength; }
            set { userBox.MaxLength = value > 0 ? value : 32767; }
        }
    }

    /// <summary>
    /// A received instant message, with a box to type the answer (OK sends it).
    /// </summary>
    public class MessageForm : MessageEditor
    {
        private XInstantMessage instantMessage;

        public MessageForm()
        {
            SetButtons(new[] { UIButton.ButtonOK, UIButton.ButtonCancel });
        }

        public string Comment { get; set; }

        public new XInstantMessage Message
        {
            get { return instantMessage; }
            set
            {
                instantMessage = value;
                base.Message = Comment + Environment.NewLine + (value == null ? string.Empty : value.Content);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.Message = Comment + Environment.NewLine + (instantMessage == null ? string.Empty : instantMessage.Content);
            base.OnShown(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && ReturnValue != UIResult.OK)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// A message the user may ask not to see again: AskLater is false once "do not ask again" is ticked.
    /// </summary>
    public class DialogBoxForm : InfoBoxForm
    {
        private readonly CheckBox dontAsk = new CheckBox { AutoSize = true };
        private readonly Button cancel = new Button();

        public DialogBoxForm()
        {
            dontAsk.Text = LocalizedString.Get("Label.DontAskAgain");
            dontAsk.Location = new Point(52, 100);
            Controls.Add(dontAsk);
            Button ok = new Button { Text = LocalizedString.Get("Button.OK"), DialogResult = DialogResult.OK };
            cancel.Text = LocalizedString.Get("Button.Cancel");
            cancel.DialogResult = DialogResult.Cancel;
            buttonPanel.Controls.Add(cancel);
            buttonPanel.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool CancelButtonVisible
        {
            get { return cancel.Visible; }
            set { cancel.Visible = value; }
        }

        public bool AskLater
        {
            get { return !dontAsk.Checked; }
        }
    }

    /// <summary>
    /// Lists the printers installed; SelectedPrinterName is the one chosen.
    /// </summary>
    public class PrinterSelector : InfoBoxForm
    {
        private readonly ComboBox printers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly PromptFactory prompt;

        public PrinterSelector(PromptFactory prompt)
        {
            this.prompt = prompt;
            Text = LocalizedString.Get("Title.Print");
            Message = LocalizedString.Get("Label.Printer");
            printers.SetBounds(52, 40, 338, 24);
            Controls.Add(printers);
            foreach (string name in PrinterSettings.InstalledPrinters)
                printers.Items.Add(name);
            if (printers.Items.Count > 0)
                printers.SelectedIndex = 0;
            SetButtons(new[] { UIButton.ButtonOK, UIButton.ButtonCancel });
        }

        public string SelectedPrinterName
        {
            get { return printers.SelectedItem as string; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && ReturnValue != UIResult.OK)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// Waits while another program holds a file: closes itself with Yes as soon as the file can be
    /// opened; Cancel gives up.
    /// </summary>
    public class SafeFileWaitForm2 : InfoBoxForm
    {
        private readonly Timer timer = new Timer { Interval = 500 };

        public SafeFileWaitForm2()
        {
            MessageIcon = MessageBoxIcon.Information;
            SetButtons(new[] { UIButton.ButtonCancel });
            timer.Tick += delegate
            {
                if (FileHelper.IsFileSafe(Path))
                {
                    timer.Stop();
                    DialogResult = DialogResult.Yes;
                }
            };
        }

        public string Path { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            timer.Stop();
            if (DialogResult != DialogResult.Yes)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// The indexing errors of this session, one line each (time, message, object), in one shared window.
    /// </summary>
    public class IndexNotifyForm : FlashableWindow
    {
        private static IndexNotifyForm instance;
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        private IndexNotifyForm()
        {
            Text = LocalizedString.Get("Title.IndexErrors");
            ClientSize = new Size(520, 260);
            list.Columns.Add(LocalizedString.Get("Column.Date"), 120);
            list.Columns.Add(LocalizedString.Get("Column.Message"), 250);
            list.Columns.Add(LocalizedString.Get("Column.Name"), 140);
            Controls.Add(list);
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Closed by the user it only hides, so the list keeps the session's errors.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public static IndexNotifyForm Get()
        {
            if (instance == null || instance.IsDisposed)
                instance = new IndexNotifyForm();
            return instance;
        }

        public void AddMessage(DateTime date, string message, IXObject obj)
        {
            MethodInvoker add = delegate
            {
                list.Items.Add(new ListViewItem(new[] { date.ToString(), message, obj == null ? string.Empty : obj.Name }));
            };
            if (InvokeRequired)
                Invoke(add);
            else
                add();
        }

        public void ShowErrorIndex()
        {
            if (!Visible)
                Show();
            Activate();
        }
    }

    /// <summary>
    /// A program to open a file with: through the shell (UseShell, the association Application/ProgId)
    /// or an executable.
    /// </summary>
    public class OpenWithProgram
    {
        public bool UseShell { get; set; }
        public string Application { get; set; }
        public string ProgId { get; set; }
        public string ExecutablePath { get; set; }

        public override string ToString()
        {
            return UseShell ? LocalizedString.Get("Label.DefaultProgram") : System.IO.Path.GetFileNameWithoutExtension(ExecutablePath);
        }
    }

    /// <summary>
    /// Chooses the program to open a file with: the shell's default, the programs associated with
    /// the extension, or one picked on disk; UseSameProgram keeps the choice for the extension.
    /// </summary>
    public class OpenWithForm : InfoBoxForm
    {
        private readonly ListBox programs = new ListBox();
        private readonly CheckBox useSame = new CheckBox { AutoSize = true };
        private string fileName;

        public OpenWithForm()
        {
            ClientSize = new Size(400, 260);
            messageLabel.Height = 30;
            programs.SetBounds(52, 45, 338, 140);
            useSame.Location = new Point(52, 190);
            useSame.Text = LocalizedString.Get("Label.UseSameProgram");
            Controls.Add(programs);
            Controls.Add(useSame);
            Button browse = new Button { Text = LocalizedString.Get("Button.Browse"), AutoSize = true };
            browse.Click += delegate
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "*.exe|*.exe" })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        programs.SelectedIndex = programs.Items.Add(new OpenWithProgram { ExecutablePath = dialog.FileName });
            };
            SetButtons(new[] { UIButton.ButtonOK, UIButton.ButtonCancel });
            buttonPanel.Controls.Add(browse);
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                Text = LocalizedString.Get("Title.OpenWith");
                Message = System.IO.Path.GetFileName(value);
                programs.Items.Clear();
                string extension = System.IO.Path.GetExtension(value);
                global::Windows.FileAssociation.FileAssociationInfo association = new global::Windows.FileAssociation.FileAssociationInfo(extension);
                if (association.Exists)
                    programs.Items.Add(new OpenWithProgram { UseShell = true, ProgId = association.ProgID });
                foreach (global::Windows.FileAssociation.OpenWithItem item in global::Windows.FileAssociation.ApplicationInfo.GetAssociatedApplications(extension).Values)
                    programs.Items.Add(new OpenWithProgram { ExecutablePath = item.ExecutablePath });
                if (programs.Items.Count > 0)
                    programs.SelectedIndex = 0;
            }
        }

        public OpenWithProgram SelectedProgram
        {
            get { return programs.SelectedItem as OpenWithProgram; }
        }

        public bool UseSameProgram
        {
            get { return useSame.Checked; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && ReturnValue != UIResult.OK)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// A peer asks to be accepted: Accept or Refuse answers through the peer service. One form per
    /// peer: Get returns the form already open for that peer.
    /// </summary>
    public class AcceptationRequestForm : InfoBoxForm
    {
        private static readonly Dictionary<Guid, AcceptationRequestForm> forms = new Dictionary<Guid, AcceptationRequestForm>();
        private XPeer peer;
        private IXPeerService peerService;
        private PromptFactory prompt;

        private AcceptationRequestForm()
        {
            Text = LocalizedString.Get("Title.AcceptRequest");
            SetButtons(new[] { new UIButton(string.Empty, "Button.Accept"), new UIButton(string.Empty, "Button.Refuse"), UIButton.ButtonClose });
        }

        /// <summary>
        /// False shows the request as read-only text (no message to type).
        /// </summary>
        public bool Editable { get; set; }

        public static AcceptationRequestForm Get(XPeer peer, string message, IXPeerService peerService, PromptFactory prompt, out bool isNew)
        {
            lock (forms)
            {
                AcceptationRequestForm form;
                isNew = !forms.TryGetValue(peer.Id, out form) || form.IsDisposed;
                if (isNew)
                {
                    form = new AcceptationRequestForm { peer = peer, peerService = peerService, prompt = prompt };
                    form.Message = LocalizedString.Get("Message.UserAcceptRequest", peer.Name)
                                   + (string.IsNullOrEmpty(message) ? string.Empty : Environment.NewLine + message);
                    form.FormClosed += delegate { lock (forms) forms.Remove(peer.Id); };
                    forms[peer.Id] = form;
                }
                return form;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && ReturnValue < 2)
            {
                try
                {
                    peerService.SendAcceptationResponse(peer.Id, ReturnValue == 0, false);
                }
                catch (Exception ex)
                {
                    prompt.ShowError(ex, false);
                }
            }
            base.OnFormClosing(e);
        }
    }
}
