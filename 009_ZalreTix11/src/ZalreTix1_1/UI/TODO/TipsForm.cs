/*
 * Shows a tips window that lists tip subjects from a zip archive named zalreTix.tips next to the
 * entry assembly and shows the chosen tip as rich text. On load, LoadSubjects reads tips.xml from
 * that archive. It keeps the Tip nodes whose lang matches the current culture and binds
 * subject/entry-name pairs to the list. Each selection reopens the archive and streams the named
 * entry into the rich text box. The static ShowTipsIfNecessary and ASyncShowTips create the form
 * on the owner's UI thread and tie its lifetime to the owner. The "TipsAtStart" setting drives
 * both the checkbox and whether tips appear at startup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;


using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI;
using Com.EltaNex.UI;
using CustomUIControls;

using ICSZip = global::ICSharpCode.SharpZipLib.Zip;


namespace ZalreTix1_1.UI.TODO
{
    public class TipsForm : SkinnableForm
    {
        #region fields

        private SplitContainer splitContainer;
        private Label subjLbl;
        private SkinnablePanel rightSP;
        private SkinnablePanel leftSP;
        private ListBox tipsLB;
        private CheckBox displayAtStartCB;
        private Button closeWBtn;
        private RichTextBox contentRTB;

        /// <summary>
        /// When true, Load picks a random tip; ASyncShowTips clears it on first start so the tip
        /// marked firstStartTip is shown instead.
        /// </summary>
        private bool _randomSelect = true;
        /// <summary>
        /// List index of the last Tip node carrying a firstStartTip attribute, set by LoadSubjects;
        /// stays 0 if none is marked.
        /// </summary>
        int _firstTip = 0;

        private IContainer components = null;

        #endregion

        #region .ctor

        /// <summary>
        /// Instances come only from ASyncShowTips. The CheckedChanged handler is already wired by
        /// InitializeComponent, so setting Checked to true here raises it and writes "true" back to
        /// the configuration.
        /// </summary>
        private TipsForm()
        {
            InitializeComponent();

            Icon = ImageHelper.GetIcon("image.LogoSE");

            LocalizedString.LocalizeComponents(this);

            ImageHelper.SetImageToButton(closeWBtn, ZalteVanImageIndex.Ok16Img, ContentAlignment.MiddleLeft);

            displayAtStartCB.Checked = IsTipsAtStart;
        }

        #endregion

        #region properties

        public bool RandomSelect
        {
            get { return _randomSelect; }
        }

        #endregion

        #region handlers

        /// <summary>
        /// Subjects must be loaded before selecting. Random.Next has an exclusive upper bound, so 5
        /// items give an index from 0 to 4. SetSelected raises SelectedIndexChanged, which loads
        /// the tip's content.
        /// </summary>
        private void TipsForm_Load(object sender, EventArgs e)
        {
            LoadSubjects();
            if (tipsLB.Items.Count == 0)
                return;
            if (_randomSelect)
            {
                int num = tipsLB.Items.Count;
                tipsLB.SetSelected(new Random().Next(0, num), true);
            }
            else
            {
                tipsLB.SetSelected(_firstTip, true);
            }
        }

        /// <summary>
        /// If the archive is missing, a message item is added and nothing is bound, so ValueMember
        /// stays empty and the selection handler ignores that item.
        /// </summary>
        private void LoadSubjects()
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            try
            {
                FileInfo f = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "zalreTix.tips"));

                if (!f.Exists)
                {
                    tipsLB.Items.Add(LocalizedString.Get("Message.NoTipsFound"));
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                // Entries are scanned in order and only the first one named tips.xml is parsed; if
                // there is none, xmlDoc stays empty.
                using (ICSZip.ZipInputStream z = new ICSZip.ZipInputStream(f.OpenRead()))
                {
                    ICSZip.ZipEntry entry;
                    while ((entry = z.GetNextEntry()) != null)
                    {
                        if (entry.Name != "tips.xml")
                            continue;

                        xmlDoc.Load(z);
                        break;
                    }
                }

                // Keeps only tips in the UI language: for a German culture the filter is
                // lang='de'.
                XmlNodeList nodes = xmlDoc.SelectNodes(@"/Tips/Tip[@lang='" + LocalizedString.CurrentCulture.TwoLetterISOLanguageName + @"']");

                int i = 0;
                string key;
                string val;
                // i counts only matching nodes, so _firstTip lines up with the bound list's
                // indexes; if several nodes are marked, the last one wins.
                foreach (XmlNode node in nodes)
                {
                    key = node.SelectSingleNode("subject").InnerText;
                    val = node.SelectSingleNode("file").InnerText;
                    if (node.Attributes["firstStartTip"] != null)
                        _firstTip = i;

                    result.Add(new KeyValuePair<string, string>(key, val));
                    i++;
                }

                // DataSource is assigned before ValueMember, and the selection handler's
                // ValueMember check skips changes raised in between.
                tipsLB.DataSource = result;
                tipsLB.DisplayMember = "Key";
                tipsLB.ValueMember = "Value";
            }
            catch (Exception x)
            {
                Trace.WriteLine("lsubj: " + x);
            }
        }

        private void tipsLB_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The selected value is the archive entry name taken from the Tip's file element.
                if (tipsLB.SelectedItem == null || tipsLB.SelectedValue == null || string.IsNullOrEmpty(tipsLB.ValueMember)) return;

                string val = tipsLB.SelectedValue.ToString();

                FileInfo f = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "zalreTix.tips"));

                if (!f.Exists)
                {
                    tipsLB.Items.Add(LocalizedString.Get("Message.NoTipsFound"));
                    return;
                }

                // The entry is copied in 8192-byte chunks, and ZipInputStream.Read returns 0 at
                // the end of the current entry. The stream is rewound because LoadFile reads from
                // the current position.
                using (MemoryStream sw = new MemoryStream())
                {
                    using (ICSZip.ZipInputStream z = new ICSZip.ZipInputStream(f.OpenRead()))
                    {
                        ICSZip.ZipEntry entry;
                        while ((entry = z.GetNextEntry()) != null)
                        {
                            if (entry.Name != val)
                                continue;

                            byte[] buffer = new byte[8192];
                            int numRead;
                            while ((numRead = z.Read(buffer, 0, buffer.Length)) > 0)
                                sw.Write(buffer, 0, numRead);
                            break;
                        }
                    }
                    sw.Seek(0, SeekOrigin.Begin);
                    contentRTB.LoadFile(sw, RichTextBoxStreamType.RichText);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("lcontent: " + x);
            }
        }

        /// <summary>
        /// The content box is read-only and not a tab stop; focus is handed back to the list so it
        /// never rests there.
        /// </summary>
        private void contentRTB_Enter(object sender, EventArgs e)
        {
            tipsLB.Focus();
        }

        private void closeWBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Persists the choice as the literal "true" or "false", which IsTipsAtStart reads back.
        /// </summary>
        private void displayAtStartCB_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                AppConfigManager.SetCustomValue("TipsAtStart", displayAtStartCB.Checked ? "true" : "false");
            }
            catch (Exception x)
            {
                Trace.WriteLine("d@strt: " + x);
            }
        }

        #endregion

        #region static methods

        /// <summary>
        /// A missing or empty value counts as true, so tips show by default. "TRUE" also passes
        /// through ToLower; any other text means false.
        /// </summary>
        private static bool IsTipsAtStart
        {
            get
            {
                string displayTipsAtStart = AppConfigManager.GetCustomValue("TipsAtStart");
                if (string.IsNullOrEmpty(displayTipsAtStart) || displayTipsAtStart.ToLower() == "true")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// First start shows tips regardless of the stored setting.
        /// </summary>
        public static void ShowTipsIfNecessary(Form owner, bool firstStart)
        {
            try
            {
                if (firstStart || IsTipsAtStart)
                    ASyncShowTips(owner, firstStart);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("showTips: " + ex);
            }
        }

        public static void ASyncShowTips(Form owner)
        {
            ASyncShowTips(owner, false);
        }

        /// <summary>
        /// When called off the UI thread, Invoke re-enters this method on the owner's thread, where
        /// InvokeRequired is false. The form is shown modeless and closes when its owner closes.
        /// </summary>
        private static void ASyncShowTips(Form owner, bool firstStart)
        {
            if (owner.InvokeRequired)
                owner.Invoke(new MethodInvoker(delegate { ASyncShowTips(owner, firstStart); }));
            else
            {
                try
                {
                    TipsForm f = new TipsForm();
                    f._randomSelect = !firstStart;

                    f.Owner = owner;
                    owner.Closing += f.Owner_Closing;
                    f.Show(owner);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ASynchowTips: " + ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Detaches from the owner's Closing event so the owner no longer calls into this closed
        /// form.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (Owner != null) Owner.Closing -= Owner_Closing;
            base.OnClosing(e);
        }

        /// <summary>
        /// Closing the tips form here triggers OnClosing, which unsubscribes this handler before
        /// Owner is cleared.
        /// </summary>
        private void Owner_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (IsDisposed == false)
                {
                    Close();
                    Owner = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("tipsFCl: " + ex);
            }
        }

        #region designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Event handlers are wired here, so changes made after this call, such as the checkbox
        /// state set in the constructor, reach their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            splitContainer = new SplitContainer();
            leftSP = new SkinnablePanel();
            tipsLB = new ListBox();
            subjLbl = new Label();
            rightSP = new SkinnablePanel();
            contentRTB = new RichTextBox();
            displayAtStartCB = new CheckBox();
            closeWBtn = new Button();
            splitContainer.Panel1.SuspendLayout();
            splitContainer.Panel2.SuspendLayout();
            splitContainer.SuspendLayout();
            leftSP.SuspendLayout();
            rightSP.SuspendLayout();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // splitContainer
            // 
            splitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainer.BackColor = Color.LightGray;
            splitContainer.Location = new Point(1, 28);
            splitContainer.Name = "splitContainer";
            splitContainer.Panel1.Controls.Add(leftSP);
            splitContainer.Panel1.Controls.Add(subjLbl);
            splitContainer.Panel1.Padding = new Padding(3, 3, 1, 3);
            splitContainer.Panel2.Controls.Add(rightSP);
            splitContainer.Panel2.Padding = new Padding(1, 3, 3, 3);
            splitContainer.Size = new Size(725, 415);
            splitContainer.SplitterDistance = 186;
            splitContainer.TabIndex = 3;
            // 
            // leftSP
            // 
            leftSP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            leftSP.BackColor = Color.White;
            leftSP.BorderColor = Color.Gray;
            leftSP.Controls.Add(tipsLB);
            leftSP.Location = new Point(3, 28);
            leftSP.Name = "leftSP";
            leftSP.Padding = new Padding(3);
            leftSP.Size = new Size(181, 384);
            leftSP.TabIndex = 2;
            // 
            // tipsLB
            // 
            tipsLB.BorderStyle = BorderStyle.None;
            tipsLB.Dock = DockStyle.Fill;
            tipsLB.FormattingEnabled = true;
            tipsLB.Location = new Point(3, 3);
            tipsLB.Name = "tipsLB";
            tipsLB.Size = new Size(175, 377);
            tipsLB.TabIndex = 0;
            tipsLB.SelectedIndexChanged += new EventHandler(tipsLB_SelectedIndexChanged);
            // 
            // subjLbl
            // 
            subjLbl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            subjLbl.AutoEllipsis = true;
            subjLbl.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            subjLbl.Location = new Point(3, 3);
            subjLbl.Name = "subjLbl";
            subjLbl.Size = new Size(181, 23);
            subjLbl.TabIndex = 1;
            subjLbl.Text = "Label.Tips.Subject";
            subjLbl.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // rightSP
            // 
            rightSP.BackColor = Color.White;
            rightSP.BorderColor = Color.Gray;
            rightSP.Controls.Add(contentRTB);
            rightSP.Dock = DockStyle.Fill;
            rightSP.Location = new Point(1, 3);
            rightSP.Name = "rightSP";
            rightSP.Padding = new Padding(3);
            rightSP.Size = new Size(531, 409);
            rightSP.TabIndex = 0;
            // 
            // contentRTB
            // 
            contentRTB.BackColor = Color.White;
            contentRTB.BorderStyle = BorderStyle.None;
            contentRTB.Dock = DockStyle.Fill;
            contentRTB.Location = new Point(3, 3);
            contentRTB.Name = "contentRTB";
            contentRTB.ReadOnly = true;
            contentRTB.Size = new Size(525, 403);
            contentRTB.TabIndex = 0;
            contentRTB.TabStop = false;
            contentRTB.Text = "";
            contentRTB.Enter += new EventHandler(contentRTB_Enter);
            // 
            // displayAtStartCB
            // 
            displayAtStartCB.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            displayAtStartCB.AutoSize = true;
            displayAtStartCB.Location = new Point(5, 450);
            displayAtStartCB.Name = "displayAtStartCB";
            displayAtStartCB.Size = new Size(121, 17);
            displayAtStartCB.TabIndex = 4;
            displayAtStartCB.Text = "Label.DisplayAtStart";
            displayAtStartCB.UseVisualStyleBackColor = true;
            displayAtStartCB.CheckedChanged += new EventHandler(displayAtStartCB_CheckedChanged);
            // 
            // closeWBtn
            // 
            closeWBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            closeWBtn.Location = new Point(614, 445);
            closeWBtn.Name = "closeWBtn";
            closeWBtn.Size = new Size(110, 24);
            closeWBtn.TabIndex = 5;
            closeWBtn.Text = "Button.Close";
            closeWBtn.UseVisualStyleBackColor = true;
            closeWBtn.Click += new EventHandler(closeWBtn_Click);
            // 
            // TipsForm
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.LightGray;
            ClientSize = new Size(727, 474);
            Controls.Add(closeWBtn);
            Controls.Add(displayAtStartCB);
            Controls.Add(splitContainer);
            HideButtons = true;
            Name = "TipsForm";
            Text = "Title.Form.Tips";
            Load += new EventHandler(TipsForm_Load);
            Controls.SetChildIndex(splitContainer, 0);
            Controls.SetChildIndex(displayAtStartCB, 0);
            Controls.SetChildIndex(closeWBtn, 0);
            splitContainer.Panel1.ResumeLayout(false);
            splitContainer.Panel2.ResumeLayout(false);
            splitContainer.ResumeLayout(false);
            leftSP.ResumeLayout(false);
            rightSP.ResumeLayout(false);
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
