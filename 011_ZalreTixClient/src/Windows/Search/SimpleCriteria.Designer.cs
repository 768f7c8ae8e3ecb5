namespace ZalreTix.Client.Windows.Search
{
    partial class SimpleCriteria
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.cboFields = new System.Windows.Forms.ComboBox();
            this.cboSearchType = new System.Windows.Forms.ComboBox();
            this.txtCriteria = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cboFields
            // 
            this.cboFields.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cboFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFields.FormattingEnabled = true;
            this.cboFields.Location = new System.Drawing.Point(3, 3);
            this.cboFields.Name = "cboFields";
            this.cboFields.Size = new System.Drawing.Size(121, 21);
            this.cboFields.TabIndex = 0;
            // 
            // cboSearchType
            // 
            this.cboSearchType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cboSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSearchType.FormattingEnabled = true;
            this.cboSearchType.Location = new System.Drawing.Point(130, 3);
            this.cboSearchType.Name = "cboSearchType";
            this.cboSearchType.Size = new System.Drawing.Size(121, 21);
            this.cboSearchType.TabIndex = 1;
            // 
            // txtCriteria
            // 
            this.txtCriteria.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtCriteria.Location = new System.Drawing.Point(257, 3);
            this.txtCriteria.MaxLength = 80;
            this.txtCriteria.Name = "txtCriteria";
            this.txtCriteria.Size = new System.Drawing.Size(233, 20);
            this.txtCriteria.TabIndex = 2;
            // 
            // SimpleCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtCriteria);
            this.Controls.Add(this.cboSearchType);
            this.Controls.Add(this.cboFields);
            this.Name = "SimpleCriteria";
            this.Size = new System.Drawing.Size(496, 27);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cboFields;
        private System.Windows.Forms.ComboBox cboSearchType;
        private System.Windows.Forms.TextBox txtCriteria;
    }
}
