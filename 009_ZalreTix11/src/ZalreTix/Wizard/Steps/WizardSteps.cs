using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Wizard.Steps
{
    /// <summary>
    /// A page of the profile wizard (the server waits for a data folder): a column of texts and
    /// fields; Next/Finish run the page's work on the server, Back returns to the page before.
    /// </summary>
    public abstract class WizardStepPage : UserControl, IWizardStep
    {
        /// <summary>
        /// Set once here; the actions list is copied, so later changes to the caller's array do not
        /// reach the page.
        /// </summary>
        private readonly string stepName;
        private readonly string stepTitle;
        private readonly List<WizardActions> actions;
        /// <summary>
        /// Texts and fields stack in one column without wrapping; the page scrolls when they
        /// outgrow it.
        /// </summary>
        private readonly FlowLayoutPanel column = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        /// <summary>
        /// Null until RegisterFlowManager is called. DoAction and the helpers that mark or store
        /// values read it, so it must be set before the page is used.
        /// </summary>
        protected IWizardFlowManager Flow;

        protected WizardStepPage(string stepName, string stepTitle, params WizardActions[] actions)
        {
            this.stepName = stepName;
            this.stepTitle = stepTitle;
            this.actions = new List<WizardActions>(actions);
            Controls.Add(column);
        }

        public string StepTitle { get { return stepTitle; } }
        public string StepName { get { return stepName; } }
        public List<WizardActions> AvailableActions { get { return actions; } }

        public void RegisterFlowManager(IWizardFlowManager wfm)
        {
            Flow = wfm;
        }

        public virtual bool IsActionEnabled(WizardActions action)
        {
            return true;
        }

        /// <summary>
        /// Cancel does nothing here. GoBack returns without the page's work. Every other action,
        /// Next or Finish, runs GoNext.
        /// </summary>
        public void DoAction(WizardActions action)
        {
            if (action == WizardActions.Cancel)
                return;
            if (action == WizardActions.GoBack)
            {
                Flow.GoBack();
                return;
            }
            // Marks from an earlier attempt are cleared before the checks below can set new ones.
            Flow.ErrorProvider.Clear();
            // The waiting state lasts through the server call. The finally block clears it even
            // when GoNext throws.
            Flow.WaitingState = true;
            try
            {
                GoNext();
            }
            catch (Exception ex)
            {
                // Any failure, including the ArgumentException from Required, ends here as a
                // message. GoToStep is then never reached, so the page stays open.
                Flow.Prompt.ShowError(ex.Message, this);
            }
            finally
            {
                Flow.WaitingState = false;
            }
        }

        /// <summary>The page's work, then the step it leads to.</summary>
        protected abstract void GoNext();

        protected Label AddText(string key)
        {
            // A height of 0 in MaximumSize leaves the height free, so long texts wrap at 480
            // pixels and grow downwards.
            var label = new Label { Text = LocalizedString.Get(key), AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0), Margin = new Padding(3, 8, 3, 3) };
            column.Controls.Add(label);
            return label;
        }

        protected TextBox AddField(string name, string labelKey, bool password)
        {
            // Each field stands under its own label in the column.
            AddText(labelKey);
            var box = new TextBox { Name = name, Width = 320, UseSystemPasswordChar = password };
            column.Controls.Add(box);
            return box;
        }

        protected RadioButton AddChoice(string name, string key, bool isChecked)
        {
            var radio = new RadioButton { Name = name, Text = LocalizedString.Get(key), Checked = isChecked, AutoSize = true };
            column.Controls.Add(radio);
            return radio;
        }

        protected CheckBox AddCheck(string name, string key)
        {
            var check = new CheckBox { Name = name, Text = LocalizedString.Get(key), AutoSize = true };
            column.Controls.Add(check);
            return check;
        }

        /// <summary>A field that must not be empty: marked and refused when it is.</summary>
        protected string Required(TextBox box)
        {
            // Text of only spaces counts as empty. Callers get the trimmed text.
            string text = box.Text.Trim();
            if (text.Length == 0)
            {
                // The same message marks the field and, through the catch in DoAction, shows in
                // the error box.
                Flow.ErrorProvider.SetError(box, LocalizedString.Get("Error.FieldRequired"));
                throw new ArgumentException(LocalizedString.Get("Error.FieldRequired"));
            }
            return text;
        }

        /// <summary>The data folder of the profile to come (the server makes it).</summary>
        protected string DataFolder(TextBox box)
        {
            string path = Required(box);
            // Later steps read the folder from SE_FOLDER_PATH; the profile and restore steps pass
            // it to the server.
            Flow.Properties["SE_FOLDER_PATH"] = path;
            return path;
        }

        protected static string DefaultDataFolder
        {
            // For example, this gives a "ZalreTix" folder inside the user's Documents folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ZalreTix"); }
        }
    }

    /// <summary>Welcome: create a profile, restore a saved one, or open an existing data folder.</summary>
    public class FirstStepTabPage : WizardStepPage
    {
        private readonly RadioButton create;
        private readonly RadioButton restore;

        public FirstStepTabPage() : base("first", "Wizard.Welcome", WizardActions.Cancel, WizardActions.GoNext)
        {
            AddText("Wizard.Welcome.Text");
            create = AddChoice("createRB", "Wizard.NewProfile", true);
            restore = AddChoice("restoreRB", "Wizard.RestoreProfile", false);
            // No field keeps this choice. It is taken whenever neither of the other two is
            // checked.
            AddChoice("recoverRB", "Wizard.ExistingFolder", false);
        }

        protected override void GoNext()
        {
            // The three radios share one container, so exactly one of them is checked.
            Flow.GoToStep(create.Checked ? "directory" : restore.Checked ? "restore" : "recover_wdir", null);
        }
    }

    /// <summary>The data folder of the new profile.</summary>
    public class DirectoryStepTabPage : WizardStepPage
    {
        private readonly TextBox folder;

        public DirectoryStepTabPage() : base("directory", "Wizard.DataFolder", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            folder = AddField("folderTB", "Wizard.DataFolder.Text", false);
            folder.Text = DefaultDataFolder;
        }

        protected override void GoNext()
        {
            DataFolder(folder);
            Flow.GoToStep("profil", null);
        }
    }

    /// <summary>The new profile: the server creates the data folder's database, keys and peer.</summary>
    public class ProfilStepTabPage : WizardStepPage
    {
        private readonly TextBox name, email, description, password, confirm;
        private readonly CheckBox wan;

        public ProfilStepTabPage() : base("profil", "Wizard.Profile", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            name = AddField("nameTB", "Wizard.Profile.Name", false);
            email = AddField("emailTB", "Wizard.Profile.Email", false);
            description = AddField("descriptionTB", "Wizard.Profile.Description", false);
            password = AddField("passwordTB", "Wizard.Profile.Password", true);
            confirm = AddField("confirmTB", "Wizard.Profile.Confirm", true);
            wan = AddCheck("wanCB", "Wizard.Profile.RegisterWan");
        }

        protected override void GoNext()
        {
            string peerName = Required(name);
            // The description is only checked here. Its trimmed text is read again for the server
            // call.
            Required(description);
            // The passwords are compared as typed, untrimmed. Two empty boxes pass.
            if (password.Text != confirm.Text)
            {
                Flow.ErrorProvider.SetError(confirm, LocalizedString.Get("Error.PasswordsDiffer"));
                throw new ArgumentException(LocalizedString.Get("Error.PasswordsDiffer"));
            }
            // Stored as "1" or "0" alongside the flag given to the server.
            Flow.Properties["REG_WAN"] = wan.Checked ? "1" : "0";
            // The folder was stored by the directory step, the only step leading here. The email
            // may be empty.
            Flow.Proxy.CreateDatabase(peerName, email.Text.Trim(), description.Text.Trim(), (string)Flow.Properties["SE_FOLDER_PATH"], password.Text, wan.Checked, false);
            // Reached only when CreateDatabase returns. A failure leaves the user on this page.
            Flow.GoToStep("profil_created", null);
        }
    }

    /// <summary>The profile is made: the program starts.</summary>
    public class ProfilCreatedStepTabPage : WizardStepPage
    {
        /// <summary>
        /// Finish is the only action: once the profile is made, there is no way back.
        /// </summary>
        public ProfilCreatedStepTabPage() : base("profil_created", "Wizard.ProfileCreated", WizardActions.Finish)
        {
            AddText("Wizard.ProfileCreated.Text");
        }

        protected override void GoNext()
        {
            Flow.GoToStep("start_zalretix", null);
        }
    }

    /// <summary>The mail program the profile's invitations go through (the server's mail plug-in is set up in the settings).</summary>
    public class MailerStep : WizardStepPage
    {
        public MailerStep() : base("mailer", "Wizard.Mailer", WizardActions.GoBack, WizardActions.Finish)
        {
            AddText("Wizard.Mailer.Text");
        }

        protected override void GoNext()
        {
            Flow.GoToStep("start_zalretix", null);
        }
    }

    /// <summary>The steps taken, before the program starts.</summary>
    public class ListStepTabPage : WizardStepPage
    {
        public ListStepTabPage() : base("list", "Wizard.Summary", WizardActions.GoBack, WizardActions.Finish)
        {
            AddText("Wizard.Summary.Text");
        }

        protected override void GoNext()
        {
            Flow.GoToStep("start_zalretix", null);
        }
    }

    /// <summary>A saved profile file and its password: the server reads the peer from it.</summary>
    public class RestoreStepTabPage : WizardStepPage
    {
        private readonly TextBox file, password;

        public RestoreStepTabPage() : base("restore", "Wizard.Restore", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            file = AddField("fileTB", "Wizard.Restore.File", false);
            password = AddField("passwordTB", "Wizard.Restore.Password", true);
        }

        protected override void GoNext()
        {
            // The file name is checked before the server is called. The password may be empty. If
            // loading fails, nothing is stored.
            XPeer peer = Flow.Proxy.LoadProfileFromFile(Required(file), password.Text);
            Flow.Properties["RESTORE_PEER"] = peer;
            // The password is kept for the server call two steps later.
            Flow.Properties["RESTORE_PASSWORD"] = password.Text;
            Flow.GoToStep("directory_restore", null);
        }
    }

    /// <summary>The data folder the restored profile goes to.</summary>
    public class DirectoryRestoreStepTabPage : WizardStepPage
    {
        private readonly TextBox folder;

        public DirectoryRestoreStepTabPage() : base("directory_restore", "Wizard.DataFolder", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            folder = AddField("folderTB", "Wizard.DataFolder.Text", false);
            folder.Text = DefaultDataFolder;
        }

        protected override void GoNext()
        {
            DataFolder(folder);
            Flow.GoToStep("restore_profil", null);
        }
    }

    /// <summary>The profile read from the file: the server restores it into the data folder.</summary>
    public class RestoreProfilStepTabPage : WizardStepPage
    {
        private readonly Label who;

        public RestoreProfilStepTabPage() : base("restore_profil", "Wizard.RestoreProfile", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            who = AddText("Wizard.RestoreProfile.Text");
            VisibleChanged += delegate
            {
                // VisibleChanged also fires when the page hides and may fire before a flow manager
                // is registered. Hence the checks. With no peer, the label keeps its localized
                // text.
                var peer = Visible && Flow != null && Flow.Properties.ContainsKey("RESTORE_PEER") ? Flow.Properties["RESTORE_PEER"] as XPeer : null;
                if (peer != null)
                    who.Text = string.Format("{0} <{1}>", peer.Name, peer.Email);
            };
        }

        protected override void GoNext()
        {
            // These three values were stored by the restore and directory_restore steps, which
            // always come first.
            Flow.Proxy.RestoreProfile((XPeer)Flow.Properties["RESTORE_PEER"], (string)Flow.Properties["SE_FOLDER_PATH"], (string)Flow.Properties["RESTORE_PASSWORD"]);
            Flow.GoToStep("profil_restored", null);
        }
    }

    /// <summary>An existing data folder (holding SEDB.sdf, as the server checks): the server opens it.</summary>
    public class RecoverWDirStepTabPage : WizardStepPage
    {
        private readonly TextBox folder;

        public RecoverWDirStepTabPage() : base("recover_wdir", "Wizard.ExistingFolder", WizardActions.Cancel, WizardActions.GoBack, WizardActions.GoNext)
        {
            folder = AddField("folderTB", "Wizard.DataFolder.Text", false);
            folder.Text = DefaultDataFolder;
        }

        protected override void GoNext()
        {
            string path = Required(folder);
            string message;
            // The folder is checked before the server is asked to open it. The selector's message
            // marks the field.
            if (!Flow.PathSelector.IsSEPathValid(path, out message))
            {
                Flow.ErrorProvider.SetError(folder, message);
                throw new ArgumentException(message);
            }
            Flow.Proxy.StartDatabase(path);
            // Stored only after StartDatabase returns, so a failed start leaves any earlier value
            // in place.
            Flow.Properties["SE_FOLDER_PATH"] = path;
            Flow.GoToStep("profil_restored", null);
        }
    }

    /// <summary>The profile is back: the program starts.</summary>
    public class ProfilRestoredStepTabPage : WizardStepPage
    {
        public ProfilRestoredStepTabPage() : base("profil_restored", "Wizard.ProfileRestored", WizardActions.Finish)
        {
            AddText("Wizard.ProfileRestored.Text");
        }

        protected override void GoNext()
        {
            Flow.GoToStep("start_zalretix", null);
        }
    }
}
