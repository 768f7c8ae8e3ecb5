namespace ZalreTix1_1.UI.Views
{
    partial class SENotSyncDocumentView
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants
        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.navigationView = new ZalreTix1_1.UI.Views.SENavigationView();
            this.btnSynchronize = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // navigationView
            // 
            this.navigationView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.navigationView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.navigationView.CheckBoxes = false;
            this.navigationView.Location = new System.Drawing.Point(0, 0);
            this.navigationView.Name = "navigationView";
            this.navigationView.Properties = null;
            this.navigationView.Size = new System.Drawing.Size(463, 363);
            this.navigationView.TabIndex = 1;
            // 
            // btnSynchronize
            // 
            this.btnSynchronize.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnSynchronize.BackColor = System.Drawing.SystemColors.Control;
            this.btnSynchronize.Location = new System.Drawing.Point(173, 366);
            this.btnSynchronize.Name = "btnSynchronize";
            this.btnSynchronize.Size = new System.Drawing.Size(113, 25);
            this.btnSynchronize.TabIndex = 2;
            this.btnSynchronize.Text = "Menu.ForceSync";
            this.btnSynchronize.UseVisualStyleBackColor = false;
            this.btnSynchronize.Click += new System.EventHandler(this.btnSynchronize_Click);
            // 
            // SENotSyncDocumentView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.btnSynchronize);
            this.Controls.Add(this.navigationView);
            this.Name = "SENotSyncDocumentView";
            this.Size = new System.Drawing.Size(463, 396);
            this.ResumeLayout(false);
        }


        #endregion

        private SENavigationView navigationView;
        private System.Windows.Forms.Button btnSynchronize;

    }
} 
