/*
 * Hosts a multi-page wizard in which each step is a Control placed on its own tab page, with the
 * form serving as every step's flow manager. The navigation list stores the tab indexes visited,
 * and its last entry is the current step: the load handler seeds it with step 0, GoToStep appends,
 * and GoBack pops. After each move RefreshNavButtons rebuilds the button bar from the current
 * step's actions, and button clicks go back to that step's DoAction, except Cancel, which the form
 * handles by notifying every visited step. DialogResult and ZalreTixStartOption tell the caller
 * how the wizard ended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;
using ZalreTix.Client.Remoting;
using ZalreTix.Client.Windows;
using System.Diagnostics;
using ZalreTix.Remote.Server;
using Com.EltaNex.UI;

namespace ZalreTix.Wizard
{
    public partial class WizardForm : FlashableWindow, IWizardFlowManager
    {
        /// <summary>
        /// The proxy itself is returned as the path selector and the peer service, so both of these
        /// properties and Proxy give out the same object.
        /// </summary>
        public IXPathSelector PathSelector { get { return proxy; } }
        public IXPeerService PeerService { get { return proxy; } }

        private readonly RemoteServerProxy proxy;

        public RemoteServerProxy Proxy { get { return proxy; } }

        /// <summary>
        /// Set only when GoToStep receives "start_zalretix", from its context; it stays null before
        /// that or when the context is not a string.
        /// </summary>
        public string ZalreTixStartOption { get { return zalreTixStartOption; } }

        /// <summary>
        /// Returns an empty string when the key is absent, and null when the stored value is not a
        /// string.
        /// </summary>
        public string SEFolderPath
        {
            get {
                if (this.Properties.ContainsKey("SE_FOLDER_PATH")) return this.Properties["SE_FOLDER_PATH"] as string;
                else return string.Empty;
            }
        }

        /// <summary>
        /// True only when the "REG_WAN" value's ToString is exactly "1"; for example an int 1 or
        /// the string "1" qualifies, while "true" does not.
        /// </summary>
        public bool RegiterOnWan
        {
            get
            {
                if (this.Properties.ContainsKey("REG_WAN")) return this.Properties["REG_WAN"].ToString() == "1";
                else return false;
            }
        }


        private readonly Client.Commands.PromptFactory prompt;
        /// <summary>
        /// Tab indexes in visiting order, used as a stack; a step reached twice appears twice.
        /// </summary>
        private readonly List<int> navigation = new List<int>();
        /// <summary>
        /// Registration order; index i matches tab page i, because the constructor clears the
        /// designer's pages before adding the steps.
        /// </summary>
        private readonly List<Steps.IWizardStep> steps = new List<Steps.IWizardStep>();
        private readonly Dictionary<string, object> properties = new Dictionary<string,object>();
        private string zalreTixStartOption;
        /// <summary>
        /// This class only stores and exposes it; nothing here invokes it.
        /// </summary>
        private MethodInvoker initVSSCallBack;

        public WizardForm(RemoteServerProxy proxy,Client.Commands.PromptFactory prompt)
        {
            this.proxy = proxy;
            this.prompt = prompt;

            InitializeComponent();
            //reorganize tab pages into correct order
            multiPageTabControl1.TabPages.Clear();

            // The order matters: index 0 is shown on load, and GoToStep searches StepName in this
            // order, so the first match wins.
            AddStep(new Steps.FirstStepTabPage());
            AddStep(new Steps.DirectoryStepTabPage());
            AddStep(new Steps.ProfilStepTabPage());
            AddStep(new Steps.ProfilCreatedStepTabPage());
            AddStep(new Steps.MailerStep());
            AddStep(new Steps.ListStepTabPage());

            AddStep(new Steps.RestoreStepTabPage());
            AddStep(new Steps.RestoreProfilStepTabPage());
            AddStep(new Steps.RecoverWDirStepTabPage());
            AddStep(new Steps.ProfilRestoredStepTabPage());
            AddStep(new Steps.DirectoryRestoreStepTabPage());


            LocalizedString.LocalizeComponents(this, false);

            this.Icon = ImageHelper.GetIcon("image.LogoSE");
        }

        public MethodInvoker InitVSSCallBack
        {
            get { return initVSSCallBack; }
            set { initVSSCallBack = value; }
        }

        public Dictionary<string, object> Properties
        {
            get { return properties; }
        }

        public Client.Commands.PromptFactory Prompt
        {
            get { return prompt; }
        }

        public ErrorProvider ErrorProvider
        {
            get { return this.errorProvider1; }
        }

        /// <summary>
        /// The cursor doubles as the flag, so anything else that changes Cursor also changes what
        /// this getter reports.
        /// </summary>
        public bool WaitingState
        {
            get { return this.Cursor == Cursors.WaitCursor; }
            set {
                if (value) this.Cursor = Cursors.WaitCursor;
                else this.Cursor = Cursors.Default; }
        }

        #region IWizardFlowManager Members

        public void GoToStep(string nextStep,object ctxt)
        {
            if (nextStep == "exit")
            {
                // Ignore separates a plain exit from OK, which means the client should start with
                // ZalreTixStartOption.
                this.DialogResult = DialogResult.Ignore;
                this.Close();
            }
            else if (nextStep == "start_zalretix")
            {
                this.DialogResult = DialogResult.OK;
                zalreTixStartOption = ctxt as string;
                this.Close();
            }
            else
            {
                // When the step last set on the path panel carries a context, its text replaces
                // the requested name, so a stored context redirects navigation.
                Step step = followPath1.CurrentStep;
                if (step != null)
                {
                    if (step.Context != null)
                        nextStep = step.Context.ToString();
                }

                // Linear search by StepName. If nothing matches, nx stays -1 and the page, history
                // and path stay unchanged, but the buttons are still rebuilt.
                int nx = -1;
                for (int i = 0; i < this.steps.Count; i++)
                {
                    if (this.steps[i].StepName == nextStep)
                    {
                        nx = i;
                        break;
                    }
                }
                if (nx >= 0)
                {
                    this.multiPageTabControl1.SelectedIndex = nx;
                    // Pushing after selecting the page makes it the current step for
                    // RefreshNavButtons and ChangeActionState.
                    navigation.Add(multiPageTabControl1.SelectedIndex);
                    this.followPath1.SetStep(this.steps[nx].StepTitle,ctxt);
                }
                else Console.Out.WriteLine("!> " + nextStep + " not found");
                RefreshNavButtons();
            }
        }

        /// <summary>
        /// The path panel drops its last entry, then the history does the same. For example,
        /// navigation [0,2,5] becomes [0,2] and tab 2 is shown again.
        /// </summary>
        public void GoBack()
        {
            followPath1.RemoveLastStep();
            // go to previous step and remove last navigation mark
            navigation.RemoveAt(navigation.Count - 1);
            int prevStep = navigation[navigation.Count - 1];
            multiPageTabControl1.SelectedIndex = prevStep;
            RefreshNavButtons();
        }

        public void ChangeActionState(Steps.IWizardStep step,Steps.WizardActions action,bool enable)
        {
            // Before the load handler seeds the history there is no current step, so nothing
            // changes.
            if (navigation.Count < 1) return;
            Steps.IWizardStep currentStep = steps[navigation[navigation.Count - 1]];
            // Only the current step may toggle buttons, since the bar always shows that step's
            // actions; calls from other steps are ignored.
            if (currentStep != step) return;
            // Buttons are matched through the Tag that RefreshNavButtons sets, and the change
            // lasts until the bar is rebuilt.
            foreach (Button btn in navButtonsFLP.Controls)
            {
                if ((Steps.WizardActions)btn.Tag == action)
                    btn.Enabled = enable;
            }
        }

        #endregion

        #region Nav Buttons

        public bool CanCancel
        {
            get
            {
                // Only visited steps are asked, and each visit separately; with navigation [0,2],
                // both step 0 and step 2 must allow Cancel. Once one refuses, && stops asking the
                // rest.
                bool response = true;
                try
                {
                    // every step must return true in order to be able to cancel
                    foreach (int n in navigation)
                    {
                        response = response && steps[n].IsActionEnabled(Steps.WizardActions.Cancel);
                    }
                } 
                catch (Exception ex)
                {
                    // A step that throws ends the loop, and the answer gathered so far is
                    // returned.
                    Trace.WriteLine(ex);
                }
                return response;
            }
        }

        /// <summary>
        /// Steps are notified newest first, the reverse of visiting order, before the form closes.
        /// </summary>
        public void Cancel()
        {
            // notify steps of cancel 
            for (int i = navigation.Count - 1; i >= 0; i--)
            {
                steps[navigation[i]].DoAction(Steps.WizardActions.Cancel);
            }
            //quit
            this.Close();
        }

        /// <summary>
        /// Rebuilds the bar for the current step. Actions are walked backwards into a right-to-left
        /// panel, so they appear left to right in list order. For example, [GoBack, GoNext, Cancel]
        /// adds Cancel, GoNext and GoBack with tab indexes 0, 1, 2, shown as Back, Continue,
        /// Cancel.
        /// </summary>
        private void RefreshNavButtons()
        {
            navButtonsFLP.Controls.Clear();
            Steps.IWizardStep currentStep = steps[navigation[navigation.Count - 1]];

            // One font and size shared by every button in this rebuild.
            Font f = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Size s = new Size(113, 25);

            int incr = 0;
            for (int i = currentStep.AvailableActions.Count - 1; i >= 0 ; i--)
            {
                Button btn = null;
                // An action outside these cases leaves btn null, so no button is added for it.
                switch (currentStep.AvailableActions[i])
                {
                    case Steps.WizardActions.Cancel:
                        btn = new Button();
                        btn.Tag = currentStep.AvailableActions[i];
                        btn.Font = f;
                        btn.Name = "cancelBtn";
                        btn.Size = s;
                        btn.TabIndex = incr++;
                        btn.Text = "Button.Cancel";
                        btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                        btn.UseVisualStyleBackColor = true;
                        btn.Click += new System.EventHandler(this.navBtnClick);
                        ImageHelper.SetImageToButton(btn, ZalteVanImageIndex.Stop, ContentAlignment.MiddleLeft);
                        // Cancel's state comes from all visited steps via CanCancel, unlike the
                        // other buttons, which ask only the current step.
                        btn.Enabled = CanCancel;
                        break;
                    case Steps.WizardActions.Finish:
                        btn = new Button();
                        btn.Tag = currentStep.AvailableActions[i];
                        btn.Font = f;
                        btn.Name = "finishBtn";
                        btn.Size = s;
                        btn.TabIndex = incr++;
                        btn.Text = "Button.Finish";
                        btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                        btn.UseVisualStyleBackColor = true;
                        btn.Click += new System.EventHandler(this.navBtnClick);
                        ImageHelper.SetImageToButton(btn, ZalteVanImageIndex.Check, ContentAlignment.MiddleLeft);
                        btn.Enabled = currentStep.IsActionEnabled(currentStep.AvailableActions[i]);
                        break;
                    case Steps.WizardActions.GoNext:
                        btn = new Button();
                        btn.Tag = currentStep.AvailableActions[i];
                        btn.Font = f;
                        btn.Name = "goNextBtn";
                        btn.Size = s;
                        btn.TabIndex = incr++;
                        btn.Text = "Button.Continue";
                        btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                        btn.UseVisualStyleBackColor = true;
                        btn.Click += new System.EventHandler(this.navBtnClick);
                        ImageHelper.SetImageToButton(btn, ZalteVanImageIndex.ArrowRight, ContentAlignment.MiddleLeft);
                        btn.Enabled = currentStep.IsActionEnabled(currentStep.AvailableActions[i]);
                        break;
                    case Steps.WizardActions.GoBack:
                        btn = new Button();
                        btn.Tag = currentStep.AvailableActions[i];
                        btn.Font = f;
                        btn.Name = "goBackBtn";
                        btn.Size = s;
                        btn.TabIndex = incr++;
                        btn.Text = "Button.Back";
                        btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                        btn.UseVisualStyleBackColor = true;
                        btn.Click += new System.EventHandler(this.navBtnClick);
                        ImageHelper.SetImageToButton(btn, ZalteVanImageIndex.ArrowLeft, ContentAlignment.MiddleLeft);
                        btn.Enabled = currentStep.IsActionEnabled(currentStep.AvailableActions[i]);
                        break;
                }

                if (btn != null)
                {
                    // Localization runs per button because these buttons are created after the
                    // constructor localized the form.
                    LocalizedString.LocalizeComponents(btn);
                    navButtonsFLP.Controls.Add(btn);
                }
            }
        }

        private void navBtnClick(object sender, EventArgs args)
        {
            // Ignores senders that are not buttons tagged with a wizard action.
            if (!(sender is Button && ((Button)sender).Tag is Steps.WizardActions)) return;
            Steps.IWizardStep currentStep = steps[navigation[navigation.Count - 1]];
            Steps.WizardActions action = (Steps.WizardActions)((Button)sender).Tag;
            // Cancel is the only action handled here; Finish, GoBack and GoNext are passed to the
            // current step's DoAction, so the step decides what happens next.
            switch (action)
            {
                case Steps.WizardActions.Cancel:
                    Cancel();
                    return;
                case Steps.WizardActions.Finish:
                    break;
                case Steps.WizardActions.GoBack:
                    break;
                case Steps.WizardActions.GoNext:
                    break;
            }
            // invoke step's go action handler
            currentStep.DoAction(action);
        }

        #endregion

        /// <summary>
        /// base.OnLoad raises Load, so WizardForm_Load has shown step 0 before the window is
        /// brought forward.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Windows.WindowsHelper.SetForegroundWindow(this.Handle);
        }

        /// <summary>
        /// A step must be a Control because it is docked inside its own tab page, and anything else
        /// throws before being added. The page text is the step name, and the step gets this form
        /// as its flow manager only after its page exists.
        /// </summary>
        private void AddStep(Steps.IWizardStep s)
        {
            if (!(s is Control))
                throw new ArgumentNullException();

            steps.Add(s);

            Control ctrl = (Control)s;
            TabPage page = new TabPage(s.StepName);

            ctrl.Dock = DockStyle.Fill;
            page.Controls.Add(ctrl);
            multiPageTabControl1.TabPages.Add(page);
            s.RegisterFlowManager(this);
        }

        /// <summary>
        /// First step
        /// </summary>
        private void WizardForm_Load(object sender, EventArgs e)
        {
            // Seeding history with index 0 gives RefreshNavButtons and every later lookup a
            // current step; the designer already selects tab 0.
            this.followPath1.SetStep(this.steps[0].StepTitle, null);
            navigation.Add(0);
            RefreshNavButtons();
        }
    }
}
