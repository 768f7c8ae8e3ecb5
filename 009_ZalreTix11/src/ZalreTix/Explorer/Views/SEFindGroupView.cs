/*
 * Lets the user search for groups on the LAN, the Internet or both, lists the groups found in a
 * checkable list, and hands the checked ones to a group finder. UpdateView subscribes to
 * GroupDiscovered and resets the form, and UnLoadView unsubscribes. A start click runs Search on a
 * worker thread, which asks the finder to search and then sleeps while results arrive. Results
 * arrive as GroupDiscovered events and are added on the UI thread through AddResults. The m_check
 * flag lets only one search run at a time, and Search's finally block restores the UI and clears
 * that flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Explorer.Grp;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.ToolBox;


namespace ZalreTix.Explorer.Views
{
    public class SEFindGroupView : SEItemView
    {
        /// <summary>
        /// 0 while idle and 1 while a search runs; set by CompareExchange in findStartBtn_Click and
        /// cleared by Exchange in Search's finally block.
        /// </summary>
        private int m_check;
        private System.Threading.Thread m_search_thread;
        /// <summary>
        /// Set by AddResults on the UI thread and read in Search's finally block to choose between
        /// checkboxes and the "no_result" text; reset to false there.
        /// </summary>
        private bool resultFound;
        /// <summary>
        /// A new Guid is made for each search and passed to both the LAN and WAN finder calls.
        /// </summary>
        private Guid sourceId;

        private UserListControl userListControl1;
        private Label findResultLbl;
        private Label findLbl;
        private Button findSaveBtn;
        private ProgressBar progressBar;
        private Label commentLbl;
        private CheckBox InternetCB;
        private CheckBox LANCB;
        private TextBox findText;
        private Button findStartBtn;
        private Label infoLbl;

        #region  constructor

        public SEFindGroupView()
        {
            InitializeComponent();
            ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.Find, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(findSaveBtn, ZalteVanImageIndex.Tick, ContentAlignment.MiddleLeft);
            LocalizedString.LocalizeComponents(this);
        }

        #endregion

        #region SEItemView members

        /// <summary>
        /// Subscribes to discovery events, stops any running search and clears the input, results
        /// and save button, leaving focus in the search box.
        /// </summary>
        public override void UpdateView(bool force)
        {
            SESrv.Instance.ClientObserver.Subcribe2Event(EventType.GroupDiscovered, GroupDiscoveredHandler);
            StopSearch();
            findSaveBtn.Enabled = false;
            resultFound = false;
            userListControl1.Clear();
            findResultLbl.Text = string.Empty;
            findText.Text = string.Empty;
            findText.Focus();
            findText.Select();
        }

        /// <summary>
        /// Matches the subscription made in UpdateView, so discovery events stop reaching this
        /// view.
        /// </summary>
        public override void UnLoadView()
        {
            SESrv.Instance.ClientObserver.Unsubcribe2Event(EventType.GroupDiscovered, GroupDiscoveredHandler);
        }

        #endregion

        private void GroupDiscoveredHandler(object sender, EventArgs e)
        {
            GroupDiscoverEventArgs ge = e as GroupDiscoverEventArgs;
            if (ge != null)
            {
                AddResults(ge.FromPeerId, ge.Groups);
            }
        }

        private void AddResults(Guid fpid, IList<XGroup> results)
        {
            // Null or empty result lists are dropped before any marshalling, so they never touch
            // the UI or set resultFound.
            if (results == null || results.Count == 0) return;
            // Discovery events can be raised off the UI thread, so the call is reposted to the UI
            // thread with the same arguments.
            if (InvokeRequired)
            {
                BeginInvoke((System.Windows.Forms.MethodInvoker)(() => AddResults(fpid, results)));
            }
            else
            {
                resultFound = true;
                userListControl1.PeerService = SESrv.Instance.PeerService;
                userListControl1.PeerMonitor = SESrv.Instance.PeerMonitor;
                foreach (XGroup xgroup in results)
                {
                    GroupNode group = ZalreTixNodeFactory.Create(new PMGroup(xgroup));
                    userListControl1.AddObject(group, group.GetSearchImage);
                }
                // The label uses the list's total count, so results from several events add up:
                // events with 2 and then 3 groups show 5.
                userListControl1.Sort();
                findResultLbl.Text = LocalizedString.Get("n_group_found", new object[] { userListControl1.Count });
            }
        }

        private void findStartBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The exception message is a localization key, and the catch below shows it as an
                // error.
                if (!StringUtilities.IsValid(findText.Text))
                    throw new Exception("Label.Search.Info");

                // CompareExchange sets m_check from 0 to 1 and returns the old value. A return of
                // 1 means a search is already running, so this click acts as Stop.
                if (System.Threading.Interlocked.CompareExchange(ref m_check, 1, 0) == 1)
                {
                    StopSearch();
                    return;
                }                
                userListControl1.Clear();
                findText.Enabled = false;
                findSaveBtn.Enabled = false;
                findStartBtn.Text = LocalizedString.Get("Button.FindStop");
                ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.Stop, ContentAlignment.MiddleLeft);

                findResultLbl.Text = "";
                userListControl1.Enabled = true;
                userListControl1.Clear();
                LaunchSearch();
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError(ex, false);
            }
        }

        private void LaunchSearch()
        {
            // The user's '*' wildcard becomes '%', so "dev*" is sent as "dev%".
            string req = findText.Text.Replace('*', '%');
            m_search_thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Search));
            m_search_thread.Start(req);
        }

        private void StopSearch()
        {
            // Search's finally block calls this from the worker thread, so the method reposts
            // itself onto the UI thread before touching controls.
            if (InvokeRequired)
            {
                BeginInvoke((System.Windows.Forms.MethodInvoker)StopSearch);
            }
            else
            {
                if (m_search_thread != null)
                {                    
                    // A thread that is sleeping or waiting is interrupted, which throws
                    // ThreadInterruptedException inside Search. Any other thread is aborted.
                    if (m_search_thread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                        m_search_thread.Interrupt();
                    else
                        m_search_thread.Abort();
                }
                findText.Enabled = true;
                findStartBtn.Enabled = true;
                findStartBtn.Text = LocalizedString.Get("Button.FindStart");
                ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.Find, ContentAlignment.MiddleLeft);
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
            }
        }


        private void Search(object req)
        {
            // The checkboxes are switched on through the UI thread because this method runs on the
            // worker thread.
            BeginInvoke((System.Windows.Forms.MethodInvoker)delegate { userListControl1.UseCheckBox = true; });
            DateTime start = DateTime.Now;
            sourceId = Guid.NewGuid();
            string text = req as string;
            PMGroupFinder finder = PMZalreTix.Root.PMGroups.CreateFinder();
            try
            {
                // With neither box checked the search returns at once; the finally block still
                // runs and shows the no-result text.
                if (!(LANCB.Checked || InternetCB.Checked)) return;
                // LAN
                if (LANCB.Checked) finder.SearchOnLan(sourceId, text);
                // Internet
                if (InternetCB.Checked)
                {
                    finder.SearchOnWan(sourceId, text);
                    int timeout = 5000;
                    timeout -= (int)(DateTime.Now - start).TotalMilliseconds;
                    if (timeout > 0)
                        System.Threading.Thread.Sleep(timeout);
                }
                System.Threading.Thread.Sleep(5000);
            }
            catch (Exception error)
            {
                // Interrupts and aborts caused by StopSearch are expected ways to end a search and
                // are not reported.
                if (!(error is System.Threading.ThreadInterruptedException) && !(error is System.Threading.ThreadAbortException))
                    SESrv.Instance.Prompt.ShowError(error, false);
            }
            finally
            {
                // Copied into a local because the delegate runs later on the UI thread, after
                // resultFound is reset below.
                bool found = resultFound;
                BeginInvoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    userListControl1.UseCheckBox = found;
                    if (!found)
                        userListControl1.AddText(LocalizedString.Get("no_result"));
                });
                // Restores the start button, the text box and the progress bar; the call is posted
                // to the UI thread.
                StopSearch();
                m_search_thread = null;
                resultFound = false;
                // Releases the flag so the next start click launches a new search rather than
                // stopping one.
                System.Threading.Interlocked.Exchange(ref m_check, 0);
            }
        }

        private void findText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter takes the same path as a button click, so during a search it stops that
            // search.
            if (e.KeyChar == '\r') findStartBtn.PerformClick();
        }

        private void userListControl1_ItemCheck(object sender, UserListItemCheckedArgs ue)
        {
            if (ue == null)
                return;
            // For editable items, the save button is enabled only while at least one item is
            // checked.
            if (!ue.IsReadOnly)
                findSaveBtn.Enabled = userListControl1.CheckedItems.Count > 0;
            else
            {
                // For read-only group items, the user is told why the group cannot be picked. A
                // null AmRegistered shows the ForceRegistration alert or the revoked alert, false
                // asks for confirmation, and true shows nothing.
                if (ue.ItemNode is GroupNode)
                {
                    GroupNode node = (GroupNode)ue.ItemNode;
                    PMGroup group = (PMGroup)node.PMObject;
                    bool flag = false;
                    switch (group.Group.AmRegistered)
                    {
                        case null:
                            if ((group.Group.Characteristics & Remote.XGroupCharacteristics.ForceRegistration) == Remote.XGroupCharacteristics.ForceRegistration)
                                SESrv.Instance.Prompt.ShowAlert("Message.AskJoinRefused", this);
                            else if (group.Group.AmRevoked)
                                SESrv.Instance.Prompt.ShowAlert("Message.Group.Revoked", this);
                            break;
                        case false:
                            flag = true;
                            break;
                    }
                    if (flag)
                        SESrv.Instance.Prompt.AskConfirm("Message.Group.Refused2", this, group.Name);
                }
            }
        }

        /// <summary>
        /// Stops any search first, then passes the checked nodes to a new finder. If nothing is
        /// checked it returns without calling the finder.
        /// </summary>
        private void findSaveBtn_Click(object sender, EventArgs e)
        {
            StopSearch();
            PMGroupFinder finder = PMZalreTix.Root.PMGroups.CreateFinder();
            try
            {
                IList<ISEItemNode> checkedItems = userListControl1.CheckedItems;
                if (null == checkedItems || checkedItems.Count <= 0) return;
                finder.AddSearchedItems(checkedItems);
            }
            catch (Exception exception)
            {
                SESrv.Instance.Prompt.ShowError(exception, false);
            }
        }

        #region Windows
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            userListControl1 = new UserListControl();
            findResultLbl = new Label();
            findLbl = new Label();
            findSaveBtn = new Button();
            progressBar = new ProgressBar();
            commentLbl = new Label();
            InternetCB = new CheckBox();
            LANCB = new CheckBox();
            findText = new TextBox();
            findStartBtn = new Button();
            infoLbl = new Label();
            SuspendLayout();
            // 
            // userListControl1
            // 
            userListControl1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right));
            userListControl1.BackColor = System.Drawing.Color.White;
            userListControl1.BorderStyle = BorderStyle.FixedSingle;
            userListControl1.EnableChangesRaising = false;
            userListControl1.Location = new System.Drawing.Point(23, 181);
            userListControl1.Name = "userListControl1";
            userListControl1.PeerMonitor = null;
            userListControl1.PeerService = null;
            userListControl1.Size = new System.Drawing.Size(404, 77);
            userListControl1.TabIndex = 54;
            userListControl1.UseCheckBox = true;
            userListControl1.ItemCheck += new EventHandler<UserListItemCheckedArgs>(userListControl1_ItemCheck);
            // 
            // findResultLbl
            // 
            findResultLbl.Anchor = AnchorStyles.Top;
            findResultLbl.BackColor = System.Drawing.Color.Transparent;
            findResultLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            findResultLbl.Location = new System.Drawing.Point(99, 159);
            findResultLbl.Name = "findResultLbl";
            findResultLbl.Size = new System.Drawing.Size(230, 18);
            findResultLbl.TabIndex = 53;
            findResultLbl.Text = "....";
            findResultLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // findLbl
            // 
            findLbl.BackColor = System.Drawing.Color.Transparent;
            findLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            findLbl.Location = new System.Drawing.Point(9, 12);
            findLbl.Name = "findLbl";
            findLbl.Size = new System.Drawing.Size(82, 21);
            findLbl.TabIndex = 45;
            findLbl.Text = "Label.Find";
            findLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // findSaveBtn
            // 
            findSaveBtn.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            findSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            findSaveBtn.Location = new System.Drawing.Point(211, 288);
            findSaveBtn.Name = "findSaveBtn";
            findSaveBtn.Size = new System.Drawing.Size(216, 26);
            findSaveBtn.TabIndex = 51;
            findSaveBtn.Text = "Button.FindGroupAdd";
            findSaveBtn.UseVisualStyleBackColor = true;
            findSaveBtn.Click += new EventHandler(findSaveBtn_Click);
            // 
            // progressBar
            // 
            progressBar.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            progressBar.BackColor = System.Drawing.SystemColors.Control;
            progressBar.Location = new System.Drawing.Point(23, 263);
            progressBar.Name = "progressBar";
            progressBar.RightToLeft = RightToLeft.No;
            progressBar.Size = new System.Drawing.Size(405, 17);
            progressBar.TabIndex = 43;
            progressBar.TabStop = false;
            // 
            // commentLbl
            // 
            commentLbl.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right));
            commentLbl.BackColor = System.Drawing.Color.White;
            commentLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            commentLbl.Location = new System.Drawing.Point(11, 125);
            commentLbl.Name = "commentLbl";
            commentLbl.Size = new System.Drawing.Size(416, 32);
            commentLbl.TabIndex = 50;
            commentLbl.Text = "Label.Search.Command";
            // 
            // InternetCB
            // 
            InternetCB.AutoSize = true;
            InternetCB.BackColor = System.Drawing.Color.Transparent;
            InternetCB.Location = new System.Drawing.Point(100, 89);
            InternetCB.Name = "InternetCB";
            InternetCB.Size = new System.Drawing.Size(91, 17);
            InternetCB.TabIndex = 47;
            InternetCB.Text = "Label.Internet";
            InternetCB.UseVisualStyleBackColor = false;
            // 
            // LANCB
            // 
            LANCB.AutoSize = true;
            LANCB.BackColor = System.Drawing.Color.Transparent;
            LANCB.Checked = true;
            LANCB.CheckState = CheckState.Checked;
            LANCB.Location = new System.Drawing.Point(100, 67);
            LANCB.Name = "LANCB";
            LANCB.Size = new System.Drawing.Size(76, 17);
            LANCB.TabIndex = 46;
            LANCB.Text = "Label.LAN";
            LANCB.UseVisualStyleBackColor = false;
            // 
            // findText
            // 
            findText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            findText.Location = new System.Drawing.Point(97, 11);
            findText.MaxLength = 50;
            findText.Name = "findText";
            findText.Size = new System.Drawing.Size(330, 21);
            findText.TabIndex = 44;
            findText.KeyPress += new KeyPressEventHandler(findText_KeyPress);
            // 
            // findStartBtn
            // 
            findStartBtn.Anchor = AnchorStyles.Top;
            findStartBtn.BackColor = System.Drawing.SystemColors.Control;
            findStartBtn.Location = new System.Drawing.Point(305, 81);
            findStartBtn.Name = "findStartBtn";
            findStartBtn.Size = new System.Drawing.Size(122, 26);
            findStartBtn.TabIndex = 48;
            findStartBtn.Text = "Button.FindStart";
            findStartBtn.UseVisualStyleBackColor = true;
            findStartBtn.Click += new EventHandler(findStartBtn_Click);
            // 
            // infoLbl
            // 
            infoLbl.AutoSize = true;
            infoLbl.BackColor = System.Drawing.Color.Transparent;
            infoLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            infoLbl.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            infoLbl.Location = new System.Drawing.Point(98, 35);
            infoLbl.Name = "infoLbl";
            infoLbl.Size = new System.Drawing.Size(95, 12);
            infoLbl.TabIndex = 49;
            infoLbl.Text = "Label.Search.Info";
            infoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SEFindGroupView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(userListControl1);
            Controls.Add(findResultLbl);
            Controls.Add(findLbl);
            Controls.Add(findSaveBtn);
            Controls.Add(progressBar);
            Controls.Add(commentLbl);
            Controls.Add(InternetCB);
            Controls.Add(LANCB);
            Controls.Add(findText);
            Controls.Add(findStartBtn);
            Controls.Add(infoLbl);
            Name = "SEFindGroupView";
            Size = new System.Drawing.Size(437, 324);
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
