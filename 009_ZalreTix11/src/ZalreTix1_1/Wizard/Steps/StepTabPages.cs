using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using SEInterfaces.MsgBox;

namespace ZalreTix1_1.Wizard.Steps
{
    /// <summary>
    /// A page of the first-run wizard: a title, the page's controls, Back and Next buttons.
    /// Next runs the page's own step (OnNext); an exception it throws is shown and the page stays.
    /// The pages pass no context to GoToStep: a step's context would redirect its next move.
    /// </summary>
    public abstract class StepTabPage : UserControl, IWizardStep
    {
        protected IWizardFlowManager FlowManager;
        protected readonly Button BackButton = new Button();
        protected readonly Button NextButton = new Button();
        /// <summary>
        /// This is the y of the next field; 40 places the first field under the title.
        /// </summary>
        private int top = 40;

        protected StepTabPage(string title, bool canGoBack)
        {
            this.BackColor = Color.White;
            Label titleLabel = new Label { Text = LocalizedString.Get(title), Font = new Font(this.Font, FontStyle.Bold) };
            titleLabel.SetBounds(10, 10, 600, 20);
            this.BackButton.Text = LocalizedString.Get("Button.Back");
            this.BackButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.BackButton.SetBounds(440, 300, 90, 25);
            // The first page of a branch has no Back.
            this.BackButton.Visible = canGoBack;
            // FlowManager is set by RegisterFlowManager before the page is used.
            this.BackButton.Click += delegate { this.FlowManager.GoBack(); };
            this.NextButton.Text = LocalizedString.Get("Button.Next");
            this.NextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.NextButton.SetBounds(540, 300, 90, 25);
            this.NextButton.Click += this.NextButton_Click;
            // The buttons at y 300 sit inside the 336-pixel page and are anchored bottom-right, so
            // they stay in the corner when the page is resized.
            this.Size = new Size(640, 336);
            this.Controls.AddRange(new Control[] { titleLabel, this.BackButton, this.NextButton });
        }

        /// <summary>
        /// The title key is "Wizard." plus StepName.
        /// </summary>
        public string StepTitle { get { return LocalizedString.Get("Wizard." + this.StepName); } }

        public abstract string StepName { get; }

        public void RegisterFlowManager(IWizardFlowManager wfm)
        {
            this.FlowManager = wfm;
        }

        public virtual void Cancel()
        {
        }

        protected string FolderPath
        {
            get
            {
                object path;
                // The default is DATA under the user's application path, used when no folder has
                // been chosen or the stored value is null. The value lives in
                // FlowManager.Properties so later pages see the folder chosen earlier.
                return this.FlowManager.Properties.TryGetValue("SE_FOLDER_PATH", out path) && path != null
                    ? path.ToString() : Path.Combine(Program.CurrentUserApplicationPath, "DATA");
            }
            set { this.FlowManager.Properties["SE_FOLDER_PATH"] = value; }
        }

        /// <summary>
        /// Does the page's step and goes on to the next page.
        /// </summary>
        protected abstract void OnNext();

        private void NextButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.OnNext();
            }
            catch (AbortException)
            {
            }
            catch (Exception ex)
            {
                // The message is used as a localization key; the pages throw with keys such as
                // "Error.InvalidDirectory".
                MessageBoxHelper.Get().ShowError(this.Handle, LocalizedString.Get(ex.Message));
            }
        }

        /// <summary>
        /// A labelled control below the previous one.
        /// </summary>
        protected T AddField<T>(string labelKey, T control) where T : Control
        {
            if (labelKey != null)
            {
                Label label = new Label { Text = LocalizedString.Get(labelKey) };
                // The label sits 3 pixels lower so its text lines up with the control.
                label.SetBounds(10, this.top + 3, 180, 20);
                this.Controls.Add(label);
            }
            // Without a label the control spans 600 pixels from x 10. With a label it starts at
            // 195 and is 330 wide. Its own height is kept.
            control.SetBounds(labelKey == null ? 10 : 195, this.top, labelKey == null ? 600 : 330, control.Height);
            this.Controls.Add(control);
            // A 20-pixel control placed at 40 puts the next field at 70.
            this.top += control.Height + 10;
            return control;
        }

        /// <summary>
        /// A folder box with its Browse button.
        /// </summary>
        protected TextBox AddFolderField(string labelKey)
        {
            TextBox box = this.AddField(labelKey, new TextBox());
            Button browse = new Button { Text = "..." };
            // Browse sits at x 530, just right of a labelled box (195 + 330 = 525), and one pixel
            // above it.
            browse.SetBounds(530, box.Top - 1, 30, 22);
            browse.Click += delegate
            {
                // The dialog opens at the folder already typed.
                using (FolderBrowserDialog dlg = new FolderBrowserDialog { SelectedPath = box.Text })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        box.Text = dlg.SelectedPath;
            };
            this.Controls.Add(browse);
            return box;
        }

        protected static string CheckedFolder(string path)
        {
            // An empty or relative path is refused. "data" throws, while "C:\data" and "\data"
            // both pass as rooted.
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
                throw new InvalidOperationException("Error.InvalidDirectory");
            return path;
        }
    }

    /// <summary>
    /// First page: create a new profile or restore one.
    /// </summary>
    public class FirstStepTabPage : StepTabPage
    {
        private readonly RadioButton createRB;

        public FirstStepTabPage()
            : base("Wizard.Welcome", false)
        {
            // Both radio buttons sit directly on the page, so they form one group; Create starts
            // checked.
            this.createRB = this.AddField(null, new RadioButton { Text = LocalizedString.Get("Wizard.CreateProfile"), Checked = true });
            this.AddField(null, new RadioButton { Text = LocalizedString.Get("Wizard.RestoreProfile") });
        }

        public override string StepName { get { return "first"; } }

        protected override void OnNext()
        {
            this.FlowManager.GoToStep(this.createRB.Checked ? "directory" : "restore", null);
        }
    }

    /// <summary>
    /// The folder of the new profile's data (its database SEDB.sdf); a folder already holding a
    /// profile is refused.
    /// </summary>
    public class DirectoryStepTabPage : StepTabPage
    {
        private readonly TextBox folderBox;

        public DirectoryStepTabPage()
            : base("Wizard.DataFolder", true)
        {
            this.folderBox = this.AddFolderField("Label.DataFolder");
        }

        public override string StepName { get { return "directory"; } }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The box is filled only when the page shows and is still empty, so a typed path
            // survives Back. FlowManager is null until registration.
            if (this.Visible && this.FlowManager != null && this.folderBox.Text.Length == 0)
                this.folderBox.Text = this.FolderPath;
        }

        protected override void OnNext()
        {
            string path = CheckedFolder(this.folderBox.Text.Trim());
            // An SEDB.sdf in the folder means a profile is already there.
            if (File.Exists(Path.Combine(path, "SEDB.sdf")))
                throw new InvalidOperationException("Error.ProfileFolderInUse");
            // Creates the missing parent folders as well; an existing folder is fine.
            Directory.CreateDirectory(path);
            // The folder is stored only after the checks pass.
            this.FolderPath = path;
            this.FlowManager.GoToStep("profil", null);
        }
    }

    /// <summary>
    /// The new profile: name, description, the database password, and whether to register on the
    /// meeting point. Next creates the peer and its database in the chosen folder.
    /// </summary>
    public class ProfilStepTabPage : StepTabPage
    {
        private readonly TextBox nameBox;
        private readonly TextBox descriptionBox;
        private readonly TextBox passwordBox;
        private readonly TextBox confirmBox;
        private readonly CheckBox registerCB;
        private string createdIn;

        public ProfilStepTabPage()
            : base("Wizard.Profile", true)
        {
            this.nameBox = this.AddField("Label.UserName", new TextBox());
            this.descriptionBox = this.AddField("Label.Description", new TextBox());
            this.passwordBox = this.AddField("Label.Password", new TextBox { UseSystemPasswordChar = true });
            this.confirmBox = this.AddField("Label.ConfirmPassword", new TextBox { UseSystemPasswordChar = true });
            this.registerCB = this.AddField(null, new CheckBox { Text = LocalizedString.Get("Label.RegisterOnWan") });
        }

        public override string StepName { get { return "profil"; } }

        protected override void OnNext()
        {
            if (!this.nameBox.Text.IsValid())
                throw new InvalidOperationException("Message.user_name_invalid");
            if (!this.descriptionBox.Text.IsValid())
                throw new InvalidOperationException("Message.descr_required");
            // Only equality is checked here; the password is not trimmed.
            if (this.passwordBox.Text != this.confirmBox.Text)
                throw new InvalidOperationException("Message.PasswordsDiffer");
            string path = this.FolderPath;
            // The names are trimmed, and the peer is made before its database.
            IPeer peer = PeerServiceSingleton.Get().CreatePeer(this.nameBox.Text.Trim(), this.descriptionBox.Text.Trim(), false);
            // Set before CreateDatabase, so Cancel also removes the files when CreateDatabase
            // throws partway.
            this.createdIn = path;
            this.FlowManager.CreateDatabase(peer, path, this.passwordBox.Text);
            // Stored as the strings "1" or "0".
            this.FlowManager.Properties["REG_WAN"] = this.registerCB.Checked ? "1" : "0";
            // The next page has no Back, so this step cannot be run a second time.
            this.FlowManager.GoToStep("profil_created", null);
        }

        /// <summary>
        /// A cancelled wizard leaves no half-made profile: the database created here goes.
        /// </summary>
        public override void Cancel()
        {
            if (this.createdIn == null)
                return;
            foreach (string name in new string[] { "SEDB.sdf", "SEDB.mdp" })
                FileHelper.SecureFileDelete(Path.Combine(this.createdIn, name));
            // Reset so that a second Cancel does nothing.
            this.createdIn = null;
        }
    }

    /// <summary>
    /// The profile is made; Next goes on to the first action.
    /// </summary>
    public class ProfilCreatedStepTabPage : StepTabPage
    {
        public ProfilCreatedStepTabPage()
            : base("Wizard.ProfileCreated", false)
        {
            this.AddField(null, new Label { Text = LocalizedString.Get("Message.ProfileCreated"), Height = 40 });
        }

        public override string StepName { get { return "profil_created"; } }

        protected override void OnNext()
        {
            this.FlowManager.GoToStep("list", null);
        }
    }

    /// <summary>
    /// What to do first once the program runs: the chosen command (SEUICommandFactory's names)
    /// is the wizard's start option; the first item starts with nothing more.
    /// </summary>
    public class ListStepTabPage : StepTabPage
    {
        /// <summary>
        /// Indexes match the list items. Null is the first item, "Wizard.Action.none", which starts
        /// the program with no command.
        /// </summary>
        private static readonly string[] Commands = { null, "grp_new", "contact_find", "grp_find", "help_quick_start" };
        private readonly ListBox actions;

        public ListStepTabPage()
            : base("Wizard.FirstAction", false)
        {
            this.actions = this.AddField(null, new ListBox { Height = 120 });
            foreach (string command in Commands)
                this.actions.Items.Add(LocalizedString.Get("Wizard.Action." + (command ?? "none")));
            this.actions.SelectedIndex = 0;
            // This is the last page, so Next reads Finish.
            this.NextButton.Text = LocalizedString.Get("Button.Finish");
        }

        public override string StepName { get { return "list"; } }

        protected override void OnNext()
        {
            // SelectedIndex is -1 when nothing is selected, and Max turns that into the first
            // item. Here the context is meant to carry the start command.
            this.FlowManager.GoToStep("start_zalretix", Commands[Math.Max(0, this.actions.SelectedIndex)]);
        }
    }

    /// <summary>
    /// Restore from a saved profile file, or start on an existing profile folder.
    /// </summary>
    public class RestoreStepTabPage : StepTabPage
    {
        private readonly RadioButton fileRB;

        public RestoreStepTabPage()
            : base("Wizard.Restore", true)
        {
            this.fileRB = this.AddField(null, new RadioButton { Text = LocalizedString.Get("Wizard.RestoreFromFile"), Checked = true });
            this.AddField(null, new RadioButton { Text = LocalizedString.Get("Wizard.RecoverFolder") });
        }

        public override string StepName { get { return "restore"; } }

        protected override void OnNext()
        {
            this.FlowManager.GoToStep(this.fileRB.Checked ? "directory_restore" : "recover_wdir", null);
        }
    }

    /// <summary>
    /// The saved profile file (.profile) and the folder of the restored profile's data.
    /// </summary>
    public class DirectoryRestoreStepTabPage : StepTabPage
    {
        private readonly TextBox fileBox;
        private readonly TextBox folderBox;

        public DirectoryRestoreStepTabPage()
            : base("Wizard.RestoreFromFile", true)
        {
            this.fileBox = this.AddField("Label.ProfileFile", new TextBox());
            Button browse = new Button { Text = "..." };
            browse.SetBounds(530, this.fileBox.Top - 1, 30, 22);
            browse.Click += delegate
            {
                using (OpenFileDialog dlg = new OpenFileDialog { CheckFileExists = true, Filter = "Profile Files (*.profile)|*.profile" })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        this.fileBox.Text = dlg.FileName;
            };
            this.Controls.Add(browse);
            this.folderBox = this.AddFolderField("Label.DataFolder");
        }

        public override string StepName { get { return "directory_restore"; } }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible && this.FlowManager != null && this.folderBox.Text.Length == 0)
                this.folderBox.Text = this.FolderPath;
        }

        protected override void OnNext()
        {
            // File.Exists is false for empty text. The path is used untrimmed.
            if (!File.Exists(this.fileBox.Text))
                throw new InvalidOperationException("Error.invalid_profile_file");
            string path = CheckedFolder(this.folderBox.Text.Trim());
            Directory.CreateDirectory(path);
            this.FolderPath = path;
            // The restore page reads this key back.
            this.FlowManager.Properties["PROFILE_FILE"] = this.fileBox.Text;
            this.FlowManager.GoToStep("restore_profil", null);
        }
    }

    /// <summary>
    /// Restores the profile file into the folder (043's UserLogic asks the profile's password and
    /// makes its database), then opens that database.
    /// </summary>
    public class RestoreProfilStepTabPage : StepTabPage
    {
        public RestoreProfilStepTabPage()
            : base("Wizard.RestoreProfile", true)
        {
            this.AddField(null, new Label { Text = LocalizedString.Get("Message.RestoreProfile"), Height = 40 });
        }

        public override string StepName { get { return "restore_profil"; } }

        protected override void OnNext()
        {
            string path = this.FolderPath;
            // A null peer leaves the wizard on this page and shows nothing.
            IPeer peer = UILogic.UILogicSingleton.GetUserLogic().RestoreProfile(path, (string)this.FlowManager.Properties["PROFILE_FILE"]);
            if (peer == null)
                return;
            // The database is started before the global peer id is set.
            this.FlowManager.StartDatabase(path);
            Com.EltaNex.Common.Global.Data.PeerId = peer.Id;
            this.FlowManager.Properties["NEW_PEER"] = peer;
            this.FlowManager.GoToStep("profil_restored", null);
        }
    }

    /// <summary>
    /// An existing profile folder (holding SEDB.sdf): the program starts on its database.
    /// </summary>
    public class RecoverWDirStepTabPage : StepTabPage
    {
        private readonly TextBox folderBox;

        public RecoverWDirStepTabPage()
            : base("Wizard.RecoverFolder", true)
        {
            this.folderBox = this.AddFolderField("Label.DataFolder");
        }

        public override string StepName { get { return "recover_wdir"; } }

        protected override void OnNext()
        {
            string path = CheckedFolder(this.folderBox.Text.Trim());
            string message;
            // The selector's message goes through NextButton_Click, which looks it up as a
            // localization key.
            if (!SEPathSelector.Create(this, ConnectionType.SqlServerCe).IsSEPathValid(path, out message))
                throw new InvalidOperationException(message);
            this.FlowManager.StartDatabase(path);
            this.FlowManager.GoToStep("profil_restored", null);
        }
    }

    /// <summary>
    /// The profile is back; Next goes on to the first action.
    /// </summary>
    public class ProfilRestoredStepTabPage : StepTabPage
    {
        public ProfilRestoredStepTabPage()
            : base("Wizard.ProfileRestored", false)
        {
            this.AddField(null, new Label { Text = LocalizedString.Get("Message.ProfileRestored"), Height = 40 });
        }

        public override string StepName { get { return "profil_restored"; } }

        protected override void OnNext()
        {
            this.FlowManager.GoToStep("list", null);
        }
    }
}
