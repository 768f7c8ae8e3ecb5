/*
 * Dialog with a name box and a description box whose behaviour comes from a FolderFormOperation
 * chosen by operation type. The public constructor builds the controls, stores the folder id and
 * then lets the operation adjust the form. The OK button hands the id, name and description to
 * that same operation and closes the dialog with OK only if the operation does not throw.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Com.EltaNex.Common.Localization;
using ZalreTixWinExplorer.Helper;
using Com.EltaNex.UI;

namespace ZalreTixWinExplorer.Helper.Forms
{
    /// <summary>
    /// FolderName and Description expose the two text boxes directly, and their values are what the
    /// OK button passes to the operation.
    /// </summary>
    public class FolderForm : Form
    {

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The ID of the folder that the form is creating or editing
        /// </summary>
        Guid m_folderId;

        /// <summary>
        /// The operation being performed - passed in to the constructor
        /// </summary>
        readonly FolderFormOperation m_operation;

        private System.Windows.Forms.TextBox dirName;
        private System.Windows.Forms.Label dirNameLbl;
        private System.Windows.Forms.Label dirPaneLbl;
        private System.Windows.Forms.TextBox dirDescr;
        private System.Windows.Forms.Button dirCreateBtn;

        /// <summary>
        /// Gets or sets whether the folder name box is enabled
        /// </summary>
        public bool EnableFolderName
        {
            get { return dirName.Enabled; }
            set { dirName.Enabled = value; }
        }

        /// <summary>
        /// Determines the operation that will be performed on closing this form
        /// </summary>
        public FolderFormOperation Operation
        {
            get
            {
                return m_operation;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the folder being worked with
        /// </summary>
        public Guid FolderId
        {
            get
            {
                return m_folderId;
            }
            set
            {
                m_folderId = value;
            }
        }

        /// <summary>
        /// Gets or sets the displayed text for the name of the new folder
        /// </summary>
        public string FolderName
        {
            get
            {
                return dirName.Text;
            }
            set
            {
                dirName.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the text for the description to be associated with the folder
        /// </summary>
        public string Description
        {
            get
            {
                return dirDescr.Text;
            }
            set
            {
                dirDescr.Text = value;
            }
        }

        /// <summary>
        /// Shared setup reached only through constructor chaining. The controls must exist before
        /// localization, the icon and the title are applied, and before the public constructor
        /// passes this form to the operation.
        /// </summary>
        private FolderForm()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            SetText();
        }

        private void SetText()
        {
            Text = LocalizedString.Get("Menu.New.Dir");
        }

        /// <summary>
        /// The chained setup has finished before this body runs, so InitializeForm receives a fully
        /// built form whose public properties it can use.
        /// </summary>
        public FolderForm(FolderFormOperationType operationType, Guid folderId)
            : this()
        {
            m_folderId = folderId;
            m_operation = FolderFormOperation.Get(operationType);
            m_operation.InitializeForm(this, folderId);
        }

        /// <summary>
        /// Creates a FolderForm based on folder create operation
        /// </summary>        
        public FolderForm(FolderFormOperationType operationType)
            : this(operationType, Guid.Empty)
        {
        }

        /// <summary>
        /// On any exception the message is shown, the form stays open and DialogResult stays
        /// unchanged, so the user can correct the input and retry.
        /// </summary>
        private void dirCreateBtn_Click(object sender, EventArgs e)
        {
            try
            {
                m_operation.Execute(m_folderId, FolderName, Description);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Disposes the designer container, if there is one, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: labels on the left, text boxes on the right and OK at the bottom right.
        /// The label texts are keys such as Label.DirName, set here before LocalizeComponents runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.dirName = new System.Windows.Forms.TextBox();
            this.dirNameLbl = new System.Windows.Forms.Label();
            this.dirPaneLbl = new System.Windows.Forms.Label();
            this.dirDescr = new System.Windows.Forms.TextBox();
            this.dirCreateBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dirName
            // 
            this.dirName.Location = new System.Drawing.Point(104, 10);
            this.dirName.Name = "dirName";
            this.dirName.Size = new System.Drawing.Size(216, 20);
            this.dirName.TabIndex = 6;
            // 
            // dirNameLbl
            // 
            this.dirNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.dirNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dirNameLbl.Location = new System.Drawing.Point(-2, 10);
            this.dirNameLbl.Name = "dirNameLbl";
            this.dirNameLbl.Size = new System.Drawing.Size(100, 21);
            this.dirNameLbl.TabIndex = 5;
            this.dirNameLbl.Text = "Label.DirName";
            this.dirNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dirPaneLbl
            // 
            this.dirPaneLbl.BackColor = System.Drawing.Color.Transparent;
            this.dirPaneLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dirPaneLbl.Location = new System.Drawing.Point(-2, 42);
            this.dirPaneLbl.Name = "dirPaneLbl";
            this.dirPaneLbl.Size = new System.Drawing.Size(100, 21);
            this.dirPaneLbl.TabIndex = 4;
            this.dirPaneLbl.Text = "Label.DirDesc";
            this.dirPaneLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dirDescr
            // 
            this.dirDescr.Location = new System.Drawing.Point(104, 42);
            this.dirDescr.Name = "dirDescr";
            this.dirDescr.Size = new System.Drawing.Size(216, 20);
            this.dirDescr.TabIndex = 7;
            // 
            // dirCreateBtn
            // 
            this.dirCreateBtn.BackColor = System.Drawing.SystemColors.Control;
            this.dirCreateBtn.Location = new System.Drawing.Point(236, 68);
            this.dirCreateBtn.Name = "dirCreateBtn";
            this.dirCreateBtn.Size = new System.Drawing.Size(84, 24);
            this.dirCreateBtn.TabIndex = 8;
            this.dirCreateBtn.Text = "OK";
            this.dirCreateBtn.UseVisualStyleBackColor = true;
            this.dirCreateBtn.Click += new System.EventHandler(this.dirCreateBtn_Click);
            // 
            // FolderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(335, 103);
            this.Controls.Add(this.dirName);
            this.Controls.Add(this.dirNameLbl);
            this.Controls.Add(this.dirPaneLbl);
            this.Controls.Add(this.dirDescr);
            this.Controls.Add(this.dirCreateBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
