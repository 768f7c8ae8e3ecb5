/*
 * A fixed-size, always-on-top window with a progress bar and a close button. A caller sets
 * ItemCount as the bar's maximum, then calls AddItem once per processed item to move the bar
 * forward by one step. The button only closes the window. Create builds and shows an instance
 * without blocking and keeps no reference to it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace ZalreTixWinExplorer.Helper.Forms
{
	/// <summary>
	/// Description résumée de AddProgessBar.
	/// </summary>
    public class AddProgessBar : Form
    {
        private Button button1;
        private ProgressBar progressBar1;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.button1 = new Button();
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            this.button1.Location = new Point(0x1be, 0x5e);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x8a, 0x22);
            this.button1.TabIndex = 0;
            this.button1.Text = "Button.Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.progressBar1.Location = new Point(2, 0x34);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(0x246, 0x19);
            this.progressBar1.TabIndex = 1;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(0x24a, 140);
            base.Controls.Add(this.progressBar1);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.Name = "AddProgessBar";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion

        #region Public Constructors

        public AddProgessBar()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls it localizes already exist.
            LocalizedString.LocalizeComponents(this);
        }
        #endregion

        /// <summary>
        /// The path argument is not read. Each call advances the bar by exactly one, and Increment
        /// keeps the value within Maximum.
        /// </summary>
        public void AddItem(string path)
        {
            this.progressBar1.Increment(1);
        }

        /// <summary>
        /// Reads and writes the bar's Maximum directly; set it before the AddItem calls so the
        /// steps fill the bar.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return progressBar1.Maximum;
            }
            set
            {
                progressBar1.Maximum = value;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        public static void Create()
        {
            AddProgessBar dlg = new AddProgessBar();
            dlg.TopMost = true;
            dlg.Activate();
            dlg.Show();
        }
    }
}
