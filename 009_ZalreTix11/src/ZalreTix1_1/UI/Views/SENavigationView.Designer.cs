using Aga.Controls;
using Com.EltaNex.Common.UI.NextUI;

namespace ZalreTix1_1.UI.Views
{
    partial class SENavigationView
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
            this.uiListView1 = new UIListView();
            this.SuspendLayout();

            this.uiListView1.CheckBoxes = false;
            this.uiListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiListView1.Location = new System.Drawing.Point(0, 0);
            this.uiListView1.Name = "uiListView1";
            this.uiListView1.Populated = false;
            this.uiListView1.Size = new System.Drawing.Size(364, 410);
            this.uiListView1.TabIndex = 1;
            this.uiListView1.Title = "SENavigationView";
            this.uiListView1.TitleImage = null;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.uiListView1);
            this.Name = "SENavigationView";
            this.Size = new System.Drawing.Size(364, 410);
            this.ResumeLayout(false);
        }


        #endregion
        private UIListView uiListView1;
    }
}
