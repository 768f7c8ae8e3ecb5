/*
 * Shows a dialog that asks which version of a document to open, offering one row per choice
 * registered through Add and returning the clicked choice through Selection. The caller must set
 * Document and add the choices before the form loads, because OnLoad builds the rows once, from
 * the items list as it stands at that moment. Each row has a 48x48 button, a bold title, a date
 * and, for ZalreTix and MergeZalreTixDisk choices, a block showing the author, checkout or
 * conflict state. Clicking a row button stores its source type and closes the form, while Cancel
 * stores None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Com.EltaNex.Common.Localization;
using System.ComponentModel;
using System.Threading;
using System.IO;
using ZalreTix.Remote.Dto;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;

namespace ZalreTix.Client.Windows
{
    public class OpenConfirmOverwrite : FlashableWindow
    {
        /// <summary>
        /// Choices in the order they were added, which is also the order of the rows; items added
        /// after the first load are never shown.
        /// </summary>
        private readonly List<Item> items = new List<Item>();
        /// <summary>
        /// Set from 0 to 1 on the first OnLoad so the row table is built only once.
        /// </summary>
        private int sorted = 0;
        private Button button1;
        private TableLayoutPanel tableLayoutPanel1;
        private IContainer components = null;
        private ToolTip toolTip1;
        private TableLayoutPanel tableText;
        private Label lblMessage;
        private PictureBox pctIcon;
        private DocumentSourceType _selection;
        /// <summary>
        /// Read by GetAuthor and by Item.DateUpdate for every type except MergeZalreTixDisk, so it
        /// must be set before the form loads.
        /// </summary>
        private XDocument _document;

        public OpenConfirmOverwrite ()
        {
            InitializeComponent();
            Icon = ImageHelper.GetIcon("image.LogoSE");
            pctIcon.Image = SystemIcons.Question.ToBitmap();
            LocalizedString.LocalizeComponents(this);

            // Closing through the title bar does not touch Selection, so it stays None unless a
            // choice button was clicked.
            Selection = DocumentSourceType.None;

            lblMessage.Text = LocalizedString.Get("Message.Confirm.Overwrite");
        }
        public DocumentSourceType Selection
        {
            get { return _selection; }
            private set { _selection = value; }
        }

        public XDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public void Add(DocumentSourceType sourceType)
        {
            Add(sourceType, true);
        }
        /// <summary>
        /// Duplicate source types are not rejected, and each call adds its own row; a disabled item
        /// still gets a row, but its button is greyed out.
        /// </summary>
        public void Add(DocumentSourceType sourceType, bool enabled)
        {
            items.Add(new Item(sourceType, this) {Enabled = enabled});
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Selection = DocumentSourceType.None;
            Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The atomic swap returns the old value, so only the call that finds 0 builds the
            // table; later calls go straight to base.OnLoad.
            if (Interlocked.CompareExchange(ref sorted, 1, 0) == 0)
            {
                var table = new TableLayoutPanel
                    {
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        ColumnCount = 2,
                    };
                // The fixed 48-pixel first column matches the 48x48 choice buttons, and the second
                // column holds the details.
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48));
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                // One auto-sized row per item; with no items the table is added empty and only the
                // message and Cancel remain usable.
                table.RowCount = items.Count;
                table.Dock = DockStyle.Fill;
                table.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;

                for (int i = 0; i < table.RowCount; i++)
                    table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                // Row 1 of the outer layout is its 100% row, between the message in row 0 and the
                // Cancel button in row 2.
                tableLayoutPanel1.Controls.Add(table, 0, 1);

                int row = 0;

                foreach (var item in items)
                {
                    var button = new Button
                    {
                        Size = new Size(48, 48),
                        Image = GetImage(item),
                        Tag = item.SourceType,
                        Enabled = item.Enabled
                    };
                    // The source type in Tag is what Button_Click reads back to set Selection.
                    button.Click += Button_Click;
                    toolTip1.SetToolTip(button, GetButtonTip(item));
                    table.Controls.Add(button, 0, row);

                    // The detail cell stacks three rows: the title, the date labels, and the
                    // author block, which takes the remaining height.
                    var table1 = new TableLayoutPanel
                    {
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        RowCount = 3,
                        ColumnCount = 1
                    };

                    table1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    table1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    table1.RowStyles.Add(new RowStyle (SizeType.Percent, 100));

                    var label1 = new Label() { Text = GetButtonTip(item), Font = new Font(Font, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 5) };
                    table1.Controls.Add(label1, 0, 0);
                    // GetDate is lazy, so Item.DateUpdate is evaluated here only when ToArray
                    // enumerates it.
                    var dates = GetDate(item);

                    var panel1 = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0), Padding = new Padding(0)};
                    panel1.Controls.AddRange(dates.ToArray());
                    
                    table1.Controls.Add(panel1, 0, 1);

                    // GetAuthor returns null for Disk items, so their third row stays empty.
                    var control = GetAuthor(item);
                    if (control != null)
                        table1.Controls.Add(control, 0, 2);

                    table.Controls.Add(table1, 1, row);

                    row++;
                }

            }

            // Runs after the rows are built, so Load handlers already see them.
            base.OnLoad(e);
        }

        /// <summary>
        /// The empty label marked as a flow break forces the controls added to the panel after it
        /// onto a new line.
        /// </summary>
        public static void SetBreak(FlowLayoutPanel panel)
        {
            var empty = new Label() { Text = "" };
                        panel.Controls.Add(empty);
            panel.SetFlowBreak(empty, true);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            // Ignores senders that are not buttons or whose Tag is not a source type, leaving
            // Selection and the form unchanged.
            if (!(button.Tag is DocumentSourceType)) return;
            var sourceType = (DocumentSourceType)button.Tag;
            Selection = sourceType;
            Close();
        }

        private TableLayoutPanel GetAuthor(Item item)
        {
            // Returns null for every type except ZalreTix and MergeZalreTixDisk.
            if (item.SourceType != DocumentSourceType.ZalreTix && item.SourceType != DocumentSourceType.MergeZalreTixDisk) return null;
            var namekey = "";
            var name = string.Empty;
            // The checkouts are fetched in every case but used only in the checked-out branch
            // below.
            var checkOuts = PMZalreTix.Root.DocumentService.GetCheckOuts(Document.Id);
            // Three cases in order: checked out, in conflict without a checkout, or neither, in
            // which case the last modifier is shown as author.
            if (Document.IsCheckOut)
            {
                // A conflict takes precedence; otherwise more than one checkout selects the
                // "ConflictComing" key, and exactly one selects the plain checkout label.
                if (Document.IsInConflict)
                    namekey = "Label.File.InConflict";
                else if (checkOuts.Count > 1)
                    namekey = "ConflictComing";
                else
                    namekey = "Label.File.Checkout";

                foreach (var checkOut in checkOuts)
                    name += string.Format("\n* {0}", checkOut.Peer.Name);
            }
            else if (Document.IsInConflict)
            {
                namekey = "Label.File.InConflict";
                var releases = PMZalreTix.Root.DocumentService.GetConflictedReleases(Document.Id);
                foreach (var release in releases)
                {
                    // Lists only releases that are in conflict, not validated and not deleted, and
                    // shows an empty name when the author peer cannot be loaded.
                    if (release.IsInConflict && !release.IsValidated && !release.IsDeleted)
                    {
                        var author = PMZalreTix.Root.PeerService.LoadPeerById(release.AuthorId);
                        name += string.Format("*{0}  (V.{1} - {2})\r\n", author == null ? string.Empty : author.Name, release.Sequence, SEColumn.FormatColumn(release.DateCreate, SEColumnFormat.DateFormat));
                    }
                }
                var file = new FileInfo(Document.FullPath);
                // The disk copy is listed as one more entry, with its truncated path and last
                // write time, only when the file exists.
                if (file.Exists)
                    name += string.Format("*{0}: {1} - {2}\r\n", LocalizedString.Get("Disk version"), FileHelper.TruncatePath(Document.FullPath), PMDocument.DateToString(file.LastWriteTime));
                // Removes the final "\r\n", so "*A  (V.3 - d)\r\n" becomes "*A  (V.3 - d)"; with
                // no entries the name stays empty.
                if (name.Length >= 2)
                    name = name.Substring(0, name.Length - 2);
            }
            else
            {
                namekey = "Column.Author";
                var peer = PMZalreTix.Root.PeerService.LoadPeerById(Document.ModifierId);
                // Shows "???" when no peer matches the modifier id.
                name = peer == null ? "???" : peer.Name;
            }

            var label1 = new Label() { Text = LocalizedString.Get(namekey) + ":", Font = new Font(Font, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 0), Anchor = AnchorStyles.Top | AnchorStyles.Left };
            var label2 = new Label() { Text = name, AutoSize = true, Margin = new Padding(0, 0, 0, 0), Anchor = AnchorStyles.Top | AnchorStyles.Left };

            var table1 = new TableLayoutPanel()
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                RowCount = 1,
                ColumnCount = 2
            };
            // The caption column sizes to its label, and the value column takes the rest of the
            // width.
            table1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table1.Margin = new Padding(0);
            table1.Padding = new Padding(0);
            table1.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            table1.Controls.Add(label1, 0, 0);
            table1.Controls.Add(label2, 1, 0);
            return table1;
            
        }

        /// <summary>
        /// Yields a bold "Column.Date" caption, then the item's date formatted by
        /// PMDocument.DateToString.
        /// </summary>
        private IEnumerable<Label> GetDate(Item item)
        {
            var label0 = new Label() { Text = LocalizedString.Get("Column.Date") + ":", Font = new Font(Font, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 5), Anchor = AnchorStyles.Top | AnchorStyles.Left };
            yield return label0;
            var label1 = new Label()
            {
                Text = PMDocument.DateToString(item.DateUpdate),
                AutoSize = true,
                Margin = new Padding(0, 0, 5, 5),
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };
            yield return label1;

        }

        /// <summary>
        /// Also used as the row title; null or an unlisted type such as None yields an empty
        /// string.
        /// </summary>
        private static string GetButtonTip(Item item)
        {
            if (item == null) return string.Empty;
            switch (item.SourceType)
            {
                case DocumentSourceType.ZalreTix:
                    return LocalizedString.Get("Label.ZalreTixDocVersion");
                case DocumentSourceType.Disk:
                    return LocalizedString.Get("Label.DiskDocVersion");
                case DocumentSourceType.MergeZalreTixDisk:
                    return LocalizedString.Get("Label.MargeZalreTixDisk");
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlisted types return null, so the button shows no image.
        /// </summary>
        private static Image GetImage(Item item)
        {
            switch (item.SourceType)
            {
                case DocumentSourceType.ZalreTix:
                    return ImageHelper.GetIcon("image.LogoSE").ToBitmap();
                case DocumentSourceType.Disk:
                    Icon smlIcon, lrgIcon;
                    // For Disk, the small icon from the shell helper is used, and the large one is
                    // discarded.
                    global::Windows.FileAssociationHelper.GetShellIcons(8, out smlIcon, out lrgIcon);
                    return smlIcon.ToBitmap();
                case DocumentSourceType.MergeZalreTixDisk:
                    return ImageHelper.GetBitmap("Menu.MergeSelected");
            }
            return null;
        }

        /// <summary>
        /// Carries a source type and an enabled flag, and keeps the owning form so DateUpdate can
        /// read its Document.
        /// </summary>
        private class Item
        {
            private readonly OpenConfirmOverwrite container;
            private bool _enabled;

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }


            public Item(DocumentSourceType sourceType, OpenConfirmOverwrite container)
            {
                SourceType = sourceType;
                this.container = container;
            }

            public DocumentSourceType SourceType { get; private set; }

            /// <summary>
            /// Disk gives the last write time of the file at Document.FullPath, MergeZalreTixDisk
            /// gives the current time when read, and any other type gives the stored
            /// Document.DateUpdate.
            /// </summary>
            public DateTime DateUpdate
            {
                get
                {
                    switch (SourceType)
                    {
                        case DocumentSourceType.Disk:
                            return new FileInfo(container.Document.FullPath).LastWriteTime;
                        case DocumentSourceType.MergeZalreTixDisk:
                            return DateTime.Now;
                        default:
                            return container.Document.DateUpdate;
                    }
                }
            }
        }


        /// <summary>
        /// libère les ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être libérées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns toolTip1, so disposing it releases the tooltip as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableText = new System.Windows.Forms.TableLayoutPanel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pctIcon = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.tableText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(354, 204);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(83, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Button.Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.button1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableText, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(440, 230);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // tableText
            // 
            this.tableText.AutoSize = true;
            this.tableText.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableText.ColumnCount = 2;
            this.tableText.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 38F));
            this.tableText.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableText.Controls.Add(this.lblMessage, 1, 0);
            this.tableText.Controls.Add(this.pctIcon, 0, 0);
            this.tableText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableText.Location = new System.Drawing.Point(3, 3);
            this.tableText.Name = "tableText";
            this.tableText.RowCount = 1;
            this.tableText.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableText.Size = new System.Drawing.Size(434, 38);
            this.tableText.TabIndex = 3;
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(41, 5);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(3, 5, 0, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(35, 13);
            this.lblMessage.TabIndex = 4;
            this.lblMessage.Text = "label1";
            // 
            // pctIcon
            // 
            this.pctIcon.Location = new System.Drawing.Point(3, 3);
            this.pctIcon.Name = "pctIcon";
            this.pctIcon.Size = new System.Drawing.Size(32, 32);
            this.pctIcon.TabIndex = 5;
            this.pctIcon.TabStop = false;
            // 
            // OpenConfirmOverwrite
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(440, 230);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OpenConfirmOverwrite";
            this.Text = "se_confirm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableText.ResumeLayout(false);
            this.tableText.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
