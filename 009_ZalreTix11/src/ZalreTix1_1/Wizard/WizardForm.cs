/*
 * Hosts a multi-step setup wizard in one form: each step is a control placed on its own tab page,
 * and steps move between pages by calling GoToStep or GoBack on this form through
 * IWizardFlowManager. A navigation list records the tab indices visited, so Back and Cancel can
 * walk them, while the FollowPath bar at the top shows the step titles. Steps share values through
 * the Properties dictionary. StartDatabase, CreateDatabase and IsEnvOK also fill it, and the
 * read-only properties at the end read it back. StartDatabase and CreateDatabase open or create
 * the protected database and point the database layer and user data path at its folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix1_1.Wizard.Steps;
using ZalreTix1_1.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Configuration;
using Windows;
using System.IO;
using System.Reflection;

namespace ZalreTix1_1.Wizard
{
    public partial class WizardForm : Form, IWizardFlowManager
    {
        #region constructor
        System.Windows.Forms.MethodInvoker initVSSCallBack;

        public System.Windows.Forms.MethodInvoker InitVSSCallBack
        {
            get { return initVSSCallBack; }
            set { initVSSCallBack = value; }
        }
        /// <summary>
        /// Tab indices of the visited steps, in visit order; WizardForm_Load seeds it with 0 and
        /// GoToStep appends each move, so the last entry is the page shown.
        /// </summary>
        private readonly List<int> navigation = new List<int>();
        /// <summary>
        /// Parallel to the tab pages: AddStep appends to both in the same order, so a step's index
        /// here is also its tab index.
        /// </summary>
        private readonly List<IWizardStep> steps = new List<IWizardStep>();
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public WizardForm()
            : base()
        {
            InitializeComponent();
            // Removes designer-time pages so the first added step gets tab index 0 and the indices
            // stay aligned with steps.
            this.multiPageTabControl1.TabPages.Clear();
			
            // The order of these calls fixes each step's index, and WizardForm_Load shows index 0
            // first.
            AddStep(new FirstStepTabPage());
            AddStep(new DirectoryStepTabPage());
            AddStep(new ProfilStepTabPage());
            AddStep(new ProfilCreatedStepTabPage());
            AddStep(new ListStepTabPage());
            AddStep(new RestoreStepTabPage());
            AddStep(new RestoreProfilStepTabPage());
            AddStep(new RecoverWDirStepTabPage());
            AddStep(new ProfilRestoredStepTabPage());
			AddStep(new DirectoryRestoreStepTabPage());
			
            // Runs after every step page is already in the form's control tree.
            Com.EltaNex.Common.Localization.LocalizedString.LocalizeComponents(this, false);
            ImageHelper.SetImageToButton(button2, ZalteVanImageIndex.Close, System.Drawing.ContentAlignment.MiddleLeft);
        }

        /// <summary>
        /// Expects a folder holding SEDB.sdf and SEDB.mdp; for a folder D:\Profile the data source
        /// becomes "D:\Profile\SEDB.sdf".
        /// </summary>
        public void StartDatabase(string folderPath)
        {
            this.Properties["SE_FOLDER_PATH"] = folderPath;
            string dbPath = Path.Combine(folderPath, "SEDB.sdf");
            string protectDBPath = Path.Combine(folderPath, "SEDB.mdp");
            DBProtection.Steps.Context ctxt = new DBProtection.Steps.StartAppContext(protectDBPath, "ZalreTix_container", string.Format("Data Source = \"{0}\"", dbPath));
            // The request fills the context, which then yields the connection string and, when
            // set, a password appended as ; password="...".
            ctxt.Request(false);
            string connectionString = (string)ctxt[DBProtection.Steps.Context.DataKey.CONNECTION_STRING];
            if (ctxt[DBProtection.Steps.Context.DataKey.PASSWORD] != null)
                connectionString += "; password=\"" + (string)ctxt[DBProtection.Steps.Context.DataKey.PASSWORD] + "\"";
            // The database layer is initialised with 50 as its second argument, and the folder is
            // then recorded as the user data path.
            DbManager.InitDBLayer(ConnectionType.SqlServerCe.ToString(), 50, connectionString);
            AppConfigManager.UserDataPath = folderPath;
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load first, so WizardForm_Load has shown the first step before
            // the window is brought to the front.
            base.OnLoad(e);
            Windows.WindowsHelper.SetForegroundWindow(this.Handle);
        }
		
        /// <summary>
        /// Creates a new database in dataPath from install.sql next to the executable, protected by
        /// passWord, then opens it as StartDatabase does, with 2 as the second DbManager argument.
        /// </summary>
        public void CreateDatabase(Com.EltaNex.Common.PeerService.IPeer peer, string dataPath, string passWord)
        {
            string protectDBPath = Path.Combine(dataPath, "SEDB.mdp");
            string dbPath = Path.Combine(dataPath, "SEDB.sdf");
            string sqlCreationPath = Path.Combine(Application.StartupPath, "install.sql");
            DBProtection.Steps.Context ctxt = new DBProtection.Steps.DBCreateContext(passWord, protectDBPath, dbPath, sqlCreationPath, "ZalreTix_container");
            ctxt.Request(false);
            string connectionString = (string)ctxt[DBProtection.Steps.Context.DataKey.CONNECTION_STRING];
            if (ctxt[DBProtection.Steps.Context.DataKey.PASSWORD] != null)
                connectionString += "; password=\"" + (string)ctxt[DBProtection.Steps.Context.DataKey.PASSWORD] + "\"";
            DbManager.InitDBLayer(ConnectionType.SqlServerCe.ToString(), 2, connectionString);
            // The peer's id becomes the global one, and the peer is kept under NEW_PEER, which
            // NewProfile reads back.
            Com.EltaNex.Common.Global.Data.PeerId = peer.Id;
            this.Properties["NEW_PEER"] = peer;
            AppConfigManager.UserDataPath = dataPath;
        }

        #region IWizardFlowManager Members

        /// <summary>
        /// Shared bag for the steps; the keys used in this class are SE_FOLDER_PATH, REG_WAN and
        /// NEW_PEER.
        /// </summary>
        public Dictionary<string, object> Properties{get{return properties;}}

        /// <summary>
        /// Set only when GoToStep receives start_zalretix; it holds ctxt when that is a string,
        /// otherwise null.
        /// </summary>
        string zalreTixStartOption;

        public string ZalreTixStartOption
        {
            get { return zalreTixStartOption; }
        }

        public void GoToStep(string nextStep, object ctxt)
        {
            // Closing does not return: the lookup below still runs, and finds no step named
            // start_zalretix unless the current step's context renames it.
            if (nextStep == "start_zalretix")
            {
                this.DialogResult = DialogResult.OK;
                zalreTixStartOption = ctxt as string;
                this.Close();
            }
            // When the current step carries a context, its text replaces nextStep: calling
            // GoToStep("a", x) while the current step's context is "b" shows the step named b.
            Step s = followPath1.CurrentStep;
            if(s!=null && s.Context!= null)
                nextStep = s.Context.ToString();
            int idx = -1;
            // Linear search by StepName; when names repeat, the first match wins.
            for (int i = 0; i < steps.Count; i++)
            {
                if (steps[i].StepName == nextStep)
                {
                    idx = i;
                    break;
                }
            }
            if (idx >= 0)
            {
                // Selects the page, pushes its index onto navigation and appends its title with
                // ctxt to the path bar; an unknown name only logs to the console and changes
                // nothing.
                this.multiPageTabControl1.SelectedIndex = idx;
                navigation.Add(multiPageTabControl1.SelectedIndex);
                followPath1.SetStep(steps[idx].StepTitle, ctxt);
            }
            else
                Console.Out.WriteLine("!> " + nextStep + " not found");
        }

        /// <summary>
        /// Pops the current page from the path bar and from navigation, then shows the new last
        /// entry, so navigation needs at least two entries when this is called.
        /// </summary>
        public void GoBack()
        {
            followPath1.RemoveLastStep();
            
            navigation.RemoveAt(navigation.Count - 1);
            int gotostep = navigation[navigation.Count - 1];
            this.multiPageTabControl1.SelectedIndex = gotostep;
        }
        #endregion
        /// <summary>
        /// Each step must be a Control: it fills a new tab page named after its StepName, and
        /// registering this form as its flow manager lets the step navigate.
        /// </summary>
        private void AddStep(IWizardStep s)
        {
            if (!(s is Control))
                throw new ArgumentNullException();
            steps.Add(s);
            Control ctl = (Control)s;
            TabPage page = new TabPage(s.StepName);
            ctl.Dock = DockStyle.Fill;
            page.Controls.Add(ctl);
            this.multiPageTabControl1.TabPages.Add(page);
            s.RegisterFlowManager(this);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Cancels visited steps from the end backwards, using the visited tab indices as
            // indices into steps.
            for (int i = navigation.Count - 1; i >= 0; i--)
            {
                steps[navigation[i]].Cancel();
            }
            // Closes only after every visited step has been cancelled, newest first; a step
            // visited twice gets Cancel twice.
            this.Close();
        }

        private void WizardForm_Load(object sender, EventArgs e)
        {
            // Shows the first step's title with no context and records tab 0, which matches the
            // initial SelectedIndex of 0.
            followPath1.SetStep(steps[0].StepTitle, null);
            navigation.Add(0);
        }
        #endregion
        /// <summary>
        /// Returns an empty string when no folder has been recorded.
        /// </summary>
        public string SEFolderPath { get { if (this.Properties.ContainsKey("SE_FOLDER_PATH")) return this.Properties["SE_FOLDER_PATH"] as string; else return string.Empty; } }
        /// <summary>
        /// True only when the REG_WAN value's text is "1", so both the number 1 and the string "1"
        /// count.
        /// </summary>
        public bool RegiterOnWan { get { if (this.Properties.ContainsKey("REG_WAN")) return (this.Properties["REG_WAN"].ToString() == "1"); else return false; } }
        /// <summary>
        /// Null when no profile has been created.
        /// </summary>
        public Com.EltaNex.Common.PeerService.IPeer NewProfile { get { if (this.Properties.ContainsKey("NEW_PEER")) return this.Properties["NEW_PEER"] as Com.EltaNex.Common.PeerService.IPeer; else return null; } }

        /// <summary>
        /// Decides whether an existing data folder can be used: the configured user data path, or a
        /// DATA folder beside the executable when that path is empty. The chosen path is stored
        /// under SE_FOLDER_PATH before checking, even if the check then fails. Returns false when
        /// the folder is missing or no selector is created. Otherwise it logs the selector's
        /// verdict and returns it, starting the database first when the verdict is valid.
        /// </summary>
        public bool IsEnvOK()
        {
            string startupPath = AppConfigManager.UserDataPath;
            if (string.IsNullOrEmpty(startupPath))
                startupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DATA");
            this.Properties["SE_FOLDER_PATH"] = startupPath;
            if (Directory.Exists(startupPath))
            {
                SEPathSelector sel = SEPathSelector.Create(this, ConnectionType.SqlServerCe);
                if (sel != null)
                {
                    string log;
                    bool valid = sel.IsSEPathValid(startupPath, out log);
                    Console.Out.WriteLine("[Wizard]> " + log);
                    if (valid)
                        StartDatabase(startupPath);
                    return valid;
                }
            }
            return false;
        }

    }
}
