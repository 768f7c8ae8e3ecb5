using System;
using System.ComponentModel;
using System.Drawing;
using GalleNia.EZNamespaceExtensions;
using System.Windows.Forms;


namespace ZalreTixWinExplorer.Helper.View
{
	/// <summary>
	/// Summary description for GroupView.
	/// </summary>
	public class GroupView : NSEShellView
	{	
		private System.ComponentModel.IContainer components = null;
		private GroupPane grpPanel;

		public GroupView()
		{		
			InitializeComponent();		
			//centering the panels
			CenterThePanel();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// code need because this class extend custom shell view 
		/// this handles resize events so you need to reposition the panels
		/// </summary>
		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			CenterThePanel();
		}

		/// <summary>
		/// centers the panels if form becomes larger than panel
		/// </summary>
		private void CenterThePanel()
		{
			// When the view is narrower than the panel, the view grows to the panel size instead,
			// so the panel is never clipped; 465x369 is the design size.
			if ( this.Width > this.grpPanel.Width )
				this.grpPanel.Left = ( this.Width - this.grpPanel.Width ) / 2;
			else
				this.Width = this.grpPanel.Width;
			
			if ( this.Height > this.grpPanel.Height )
				this.grpPanel.Top = ( this.Height - this.grpPanel.Height ) / 2;
			else
				this.Height = this.grpPanel.Height;
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// grpPanel
			// 
			this.grpPanel = new GroupPane();
			this.SuspendLayout();
			this.grpPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.grpPanel.BackColor = System.Drawing.Color.White;
			this.grpPanel.Location = new System.Drawing.Point( 0, 0 );
			this.grpPanel.Name = "grpPanel";
			this.grpPanel.Size = new System.Drawing.Size(465, 369);
			this.grpPanel.TabIndex = 0;		
			// 
			// GroupView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.grpPanel);
			this.Name = "GroupView";
			this.Size = new System.Drawing.Size(465, 369);
			this.ResumeLayout( false );
		}

		public override bool OnCreateView()
		{
			// Returning true tells the host the view was created; the panel is already built in
			// the constructor.
			return true;
		}		
	}
}
