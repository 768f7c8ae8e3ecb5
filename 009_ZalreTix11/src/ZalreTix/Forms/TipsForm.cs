/*
 * Shows a tips window whose subjects and rich-text bodies come from a zip archive named
 * ZalreTix.tips beside the entry assembly. On load, the subject list is filled for the current
 * language and one tip is selected: a random one, or on first start the one marked firstStartTip.
 * Selecting a subject extracts its file from the archive into the read-only text box. The static
 * entry points move onto the owner's UI thread, show the form modelessly and close it with its
 * owner, while the checkbox stores the "TipsAtStart" preference through the server proxy.
 */
namespace ZalreTix.Forms
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using ZalreTix.Remote.Server;
    using ZalreTix.Client.Windows;
    using System.Reflection;
    using System.Collections.Generic;
    using Com.EltaNex.UI;
    using Com.EltaNex.Common.Localization;
    using System.Xml;

    public partial class TipsForm : FlashableWindow
    {
        /// <summary>
        /// True makes Load pick a random tip. ASyncShowTips sets it to false for a first start, so
        /// _firstTip is selected instead.
        /// </summary>
        bool _randomSelect = true;
        /// <summary>
        /// Index of the last tip that carries a firstStartTip attribute. It stays 0 when no tip
        /// does.
        /// </summary>
        int _firstTip = 0;

        public TipsForm()
        {
            InitializeComponent();
            Icon = ImageHelper.GetIcon("image.LogoSE");
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(closeWBtn, ZalteVanImageIndex.Close, ContentAlignment.MiddleLeft);
            // The designer leaves Checked false. When IsTipsAtStart is true, this assignment
            // raises CheckedChanged, which writes "True" back through the proxy.
            displayAtStartCB.Checked = IsTipsAtStart;
        }

        /// <summary>
        /// Reads tips.xml from the ZalreTix.tips zip beside the entry assembly and lists the tips
        /// for the current UI language. A missing file shows a single notice; other failures are
        /// traced and leave the list empty.
        /// </summary>
        void LoadSubjects()
        {
            List<KeyValuePair<string, string>> subjects = new List<KeyValuePair<string, string>>();
            try
            {
                FileInfo fInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ZalreTix.tips"));

                if (!fInfo.Exists)
                {
                    tipsLB.Items.Add(LocalizedString.Get("Message.NoTipsFound"));
                    return;
                }

                XmlDocument doc = new XmlDocument();
                // A null resolver keeps the load from fetching external DTDs or entities.
                doc.XmlResolver = null;

                using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fInfo.OpenRead()))
                {

                    ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                    // Only the first entry named exactly tips.xml is parsed, and the scan stops
                    // there.
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        if (theEntry.Name != "tips.xml")
                        {
                            continue;
                        }

                        doc.Load(s);
                        break;
                    }
                }
                
                // Picks Tip elements under the Tips root whose lang attribute equals the current
                // culture's two-letter code, for example 'en' for an English culture.
                XmlNodeList nodes = doc.SelectNodes("/Tips/Tip[@lang='" + LocalizedString.CurrentCulture.TwoLetterISOLanguageName + "']");
                int count = 0;
                foreach (XmlNode tipNode in nodes)
                {
                    // Each tip needs subject and file children. If one is missing, InnerText is
                    // read on a null node and throws, and the catch below leaves the list unbound.
                    string subject = tipNode.SelectSingleNode("subject").InnerText;
                    string file = tipNode.SelectSingleNode("file").InnerText;
                    
                    if(tipNode.Attributes["firstStartTip"]!=null)
                        _firstTip = count;

                    subjects.Add(new KeyValuePair<string, string>(subject, file));
                    count++;
                }
                // Binding KeyValuePair items shows the subject (Key) in the list and exposes the
                // archive entry name (Value) as SelectedValue.
                tipsLB.DataSource = subjects;
                tipsLB.DisplayMember = "Key";
                tipsLB.ValueMember = "Value";
            }
            catch(Exception zipE)
            {
                Trace.WriteLine("lsubj: " + zipE);
            }
            
        }

        public static bool IsTipsAtStart
        {
            get { string atStart = SESrv.Instance.Proxy.GetCustomValue("TipsAtStart"); 
                // A missing or empty value counts as enabled. Any value other than "true" (in any
                // letter case) disables tips at start.
                if (String.IsNullOrEmpty(atStart) || atStart.ToLower() == "true") return true; else return false; } 
        }

        public static void ASyncShowTips(Form owner)
        {
            ASyncShowTips(owner, false);
        }
        
        public bool RandomSelect
        {
            get { return _randomSelect; }
        }

        /// <summary>
        /// Invoke reruns this method on the owner's UI thread and waits for it, so the form is
        /// always created on that thread.
        /// </summary>
        private static void ASyncShowTips(Form owner, bool firstStart)
        {
            if (owner.InvokeRequired)
            {
                owner.Invoke((MethodInvoker)(() => ASyncShowTips(owner, firstStart)));
            }
            else
            {
                try
                {
                    TipsForm form = new TipsForm();
                    form._randomSelect = !firstStart;

                    form.Owner = owner;
                    // Subscribing to the owner's Closing event makes the tips form close along
                    // with its owner. OnClosing removes the subscription.
                    owner.Closing += form.Owner_Closing;
                    form.Show(owner);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ASynchowTips: " + ex);
                }
            }
        }

        public static void ShowTipsIfNecessary(Form owner, bool firstStart)
        {
            try
            {
                // A first start shows the tips whatever the stored preference says.
                if (firstStart || IsTipsAtStart)
                    ASyncShowTips(owner, firstStart);
            }
            catch (Exception x)
            {
                Trace.WriteLine("showTips: "+x);
            }
        }

        private void Owner_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!IsDisposed)
                {
                    this.Close();
                    Owner = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("tipsFCl: " + ex);
            }
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Detaches from the owner so its Closing event no longer calls into this form.
            if (Owner != null)
                Owner.Closing -= Owner_Closing;

            base.OnClosing(e);
        }

        private void closeWBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tipsLB_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Returns when nothing usable is selected. This includes the change raised while
                // DataSource is assigned in LoadSubjects, before ValueMember is set.
                if (tipsLB.SelectedItem == null || tipsLB.SelectedValue == null ||
                string.IsNullOrEmpty(tipsLB.ValueMember))
                    return;

                string fn = tipsLB.SelectedValue.ToString();

                FileInfo fInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ZalreTix.tips"));

                if (!fInfo.Exists)
                {
                    tipsLB.Items.Add(LocalizedString.Get("Message.NoTipsFound"));
                    return;
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fInfo.OpenRead()))
                    {

                        ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                        while ((theEntry = s.GetNextEntry()) != null)
                        {
                            // Entry names are compared ordinally and case-sensitively with the
                            // file text from tips.xml, including any folder path.
                            if (theEntry.Name != fn)
                            {
                                continue;
                            }

                            // Copies the entry in 8192-byte chunks. Read returns only the current
                            // entry's decompressed bytes and returns 0 at its end.
                            int size = 8192;
                            byte[] data = new byte[size];
                            while ((size = s.Read(data, 0, data.Length)) > 0)
                                ms.Write(data, 0, size);
                            break;
                        }
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                    contentRTB.LoadFile(ms, RichTextBoxStreamType.RichText);
                }

            }
            catch(Exception ex)
            {
                Trace.WriteLine("lcontent: " + ex);
            }
        }

        private void TipsForm_Load(object sender, EventArgs e)
        {
            LoadSubjects();
            // For example, with 12 subjects rand.Next(0, 12) yields an index from 0 to 11. The
            // count check skips selection when the list is empty.
            if (_randomSelect)
            {
                int num = tipsLB.Items.Count;
                Random rand = new Random();
                if (num > 0)
                    tipsLB.SetSelected(rand.Next(0, num), true);
            }
            else
            {
                // On first start the tip flagged firstStartTip is selected, or index 0 if no tip
                // was flagged.
                tipsLB.SetSelected(_firstTip, true);
            }
        }

        private void displayAtStartCB_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Stores "True" or "False", which IsTipsAtStart lowercases before comparing. Any
                // failure to store is ignored.
                SESrv.Instance.Proxy.SetCustomValue("TipsAtStart", displayAtStartCB.Checked.ToString());
            }
            catch { }
        }
    }
}
