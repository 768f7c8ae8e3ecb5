namespace ZalreTix.Panes
{
	partial class MonitoringPane
	{
		private System.Windows.Forms.Panel monitorPane;
		private System.Windows.Forms.Button closeBtn;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ListView peerStatesLV;
		private System.Windows.Forms.ColumnHeader peer;
		private System.Windows.Forms.ColumnHeader peerState;
		private System.Windows.Forms.Button refreshBtn;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label relayLbl;
		private System.Windows.Forms.PictureBox relayStatePB;
		private System.Windows.Forms.Button reTryRelayBtn;
		private System.Windows.Forms.PictureBox pictMoreInfo;
		private System.Windows.Forms.PictureBox pictBuyIt;
		private System.Windows.Forms.PictureBox pictImg;

		private void InitializeComponent()
		{
			this.monitorPane = new System.Windows.Forms.Panel();
			this.closeBtn = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.pictBuyIt = new System.Windows.Forms.PictureBox();
			this.pictMoreInfo = new System.Windows.Forms.PictureBox();
			this.refreshBtn = new System.Windows.Forms.Button();
			this.peerStatesLV = new System.Windows.Forms.ListView();
			this.peer = new System.Windows.Forms.ColumnHeader();
			this.peerState = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.relayStatePB = new System.Windows.Forms.PictureBox();
			this.reTryRelayBtn = new System.Windows.Forms.Button();
			this.relayLbl = new System.Windows.Forms.Label();
			this.pictImg = new System.Windows.Forms.PictureBox();
			this.monitorPane.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.relayStatePB)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictImg)).BeginInit();
			this.SuspendLayout();
			// 
			// monitorPane
			// 
			this.monitorPane.BackColor = System.Drawing.Color.White;
			this.monitorPane.Controls.Add(this.closeBtn);
			this.monitorPane.Controls.Add(this.groupBox2);
			this.monitorPane.Controls.Add(this.groupBox1);
			this.monitorPane.Dock = System.Windows.Forms.DockStyle.Fill;
			this.monitorPane.Location = new System.Drawing.Point(0, 0);
			this.monitorPane.Name = "monitorPane";
			this.monitorPane.Size = new System.Drawing.Size(500, 355);
			this.monitorPane.TabIndex = 0;
			// 
			// closeBtn
			// 
			this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeBtn.BackColor = System.Drawing.SystemColors.Control;
			this.closeBtn.Location = new System.Drawing.Point(365, 326);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(120, 23);
			this.closeBtn.TabIndex = 9;
			this.closeBtn.Text = "Button.Close";
			this.closeBtn.UseVisualStyleBackColor = true;
			this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.pictBuyIt);
			this.groupBox2.Controls.Add(this.pictMoreInfo);
			this.groupBox2.Controls.Add(this.refreshBtn);
			this.groupBox2.Controls.Add(this.peerStatesLV);
			this.groupBox2.Controls.Add(this.pictImg);
			this.groupBox2.Location = new System.Drawing.Point(6, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(485, 240);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Label.Peers.State";
			// 
			// pictBuyIt
			// 
			this.pictBuyIt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pictBuyIt.BackColor = System.Drawing.Color.Gray;
			this.pictBuyIt.Location = new System.Drawing.Point(162, 212);
			this.pictBuyIt.Name = "pictBuyIt";
			this.pictBuyIt.Size = new System.Drawing.Size(106, 25);
			this.pictBuyIt.TabIndex = 14;
			this.pictBuyIt.TabStop = false;
			this.pictBuyIt.Visible = false;
			this.pictBuyIt.MouseLeave += new System.EventHandler(this.pict_leave);
			this.pictBuyIt.Click += new System.EventHandler(this.pictBuyIt_Click);
			this.pictBuyIt.MouseHover += new System.EventHandler(this.pict_hover);
			// 
			// pictMoreInfo
			// 
			this.pictMoreInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pictMoreInfo.BackColor = System.Drawing.Color.Gray;
			this.pictMoreInfo.Location = new System.Drawing.Point(294, 212);
			this.pictMoreInfo.Name = "pictMoreInfo";
			this.pictMoreInfo.Size = new System.Drawing.Size(183, 25);
			this.pictMoreInfo.TabIndex = 13;
			this.pictMoreInfo.TabStop = false;
			this.pictMoreInfo.Visible = false;
			this.pictMoreInfo.MouseLeave += new System.EventHandler(this.pict_leave);
			this.pictMoreInfo.Click += new System.EventHandler(this.pictBuyIt_Click);
			this.pictMoreInfo.MouseHover += new System.EventHandler(this.pict_hover);
			// 
			// refreshBtn
			// 
			this.refreshBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.refreshBtn.BackColor = System.Drawing.SystemColors.Control;
			this.refreshBtn.Location = new System.Drawing.Point(359, 213);
			this.refreshBtn.Name = "refreshBtn";
			this.refreshBtn.Size = new System.Drawing.Size(120, 23);
			this.refreshBtn.TabIndex = 8;
			this.refreshBtn.Text = "Button.Refresh";
			this.refreshBtn.UseVisualStyleBackColor = true;
			this.refreshBtn.Click += new System.EventHandler(this.refreshBtn_Click);
			// 
			// peerStatesLV
			// 
			this.peerStatesLV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.peerStatesLV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.peer,
			this.peerState});
			this.peerStatesLV.Location = new System.Drawing.Point(9, 19);
			this.peerStatesLV.Name = "peerStatesLV";
			this.peerStatesLV.Size = new System.Drawing.Size(470, 190);
			this.peerStatesLV.TabIndex = 6;
			this.peerStatesLV.UseCompatibleStateImageBehavior = false;
			this.peerStatesLV.View = System.Windows.Forms.View.Details;
			// 
			// peer
			// 
			this.peer.Text = "Column.Peer.Name";
			this.peer.Width = 177;
			// 
			// peerState
			// 
			this.peerState.Text = "Column.Peer.State";
			this.peerState.Width = 275;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.relayStatePB);
			this.groupBox1.Controls.Add(this.reTryRelayBtn);
			this.groupBox1.Controls.Add(this.relayLbl);
			this.groupBox1.Location = new System.Drawing.Point(6, 249);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(485, 71);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Label.Relay.State";
			// 
			// relayStatePB
			// 
			this.relayStatePB.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.relayStatePB.Location = new System.Drawing.Point(6, 18);
			this.relayStatePB.Name = "relayStatePB";
			this.relayStatePB.Size = new System.Drawing.Size(20, 20);
			this.relayStatePB.TabIndex = 2;
			this.relayStatePB.TabStop = false;
			// 
			// reTryRelayBtn
			// 
			this.reTryRelayBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.reTryRelayBtn.BackColor = System.Drawing.SystemColors.Control;
			this.reTryRelayBtn.Location = new System.Drawing.Point(359, 28);
			this.reTryRelayBtn.Name = "reTryRelayBtn";
			this.reTryRelayBtn.Size = new System.Drawing.Size(120, 23);
			this.reTryRelayBtn.TabIndex = 7;
			this.reTryRelayBtn.Text = "Button.Relay.Reconnect";
			this.reTryRelayBtn.UseVisualStyleBackColor = true;
			this.reTryRelayBtn.Click += new System.EventHandler(this.reTryRelayBtn_Click);
			// 
			// relayLbl
			// 
			this.relayLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.relayLbl.BackColor = System.Drawing.Color.White;
			this.relayLbl.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.relayLbl.Location = new System.Drawing.Point(26, 20);
			this.relayLbl.Name = "relayLbl";
			this.relayLbl.Size = new System.Drawing.Size(327, 45);
			this.relayLbl.TabIndex = 1;
			this.relayLbl.Text = "Label.Relay";
			this.relayLbl.TextChanged += new System.EventHandler(this.relayLbl_TextChanged);
			// 
			// pictImg
			// 
			this.pictImg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pictImg.BackColor = System.Drawing.Color.Silver;
			this.pictImg.Location = new System.Drawing.Point(9, 19);
			this.pictImg.Name = "pictImg";
			this.pictImg.Size = new System.Drawing.Size(470, 190);
			this.pictImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictImg.TabIndex = 10;
			this.pictImg.TabStop = false;
			this.pictImg.Visible = false;
			// 
			// MonitoringPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.monitorPane);
			this.Name = "MonitoringPane";
			this.Size = new System.Drawing.Size(500, 355);
			this.monitorPane.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).EndInit();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.relayStatePB)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictImg)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
