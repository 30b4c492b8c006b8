namespace VeltaLix {
	partial class MainForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VeltaLix.MainForm));
			this.lbLog = new System.Windows.Forms.ListBox();
			this.timerProcessQueue = new System.Windows.Forms.Timer(this.components);
			this.ssStatus = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.epIpAddress = new System.Windows.Forms.ErrorProvider(this.components);
			this.timerDisconnect = new System.Windows.Forms.Timer(this.components);
			this.cbVerbose = new System.Windows.Forms.CheckBox();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openInBrowserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.webToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.xmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pbScreen = new System.Windows.Forms.PictureBox();
			this.tsMenu = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.tscbPort = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbConnectDisconnect = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbSaveImage = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbCrawl = new System.Windows.Forms.ToolStripButton();
			this.ssStatus.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.epIpAddress)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbScreen)).BeginInit();
			this.tsMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbLog
			// 
			this.lbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbLog.FormattingEnabled = true;
			this.lbLog.Location = new System.Drawing.Point(171, 0);
			this.lbLog.Name = "lbLog";
			this.lbLog.Size = new System.Drawing.Size(149, 212);
			this.lbLog.TabIndex = 2;
			this.lbLog.Visible = false;
			this.lbLog.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lbLog_MouseClick);
			// 
			// timerProcessQueue
			// 
			this.timerProcessQueue.Enabled = true;
			this.timerProcessQueue.Interval = 50;
			this.timerProcessQueue.Tick += new System.EventHandler(this.timerProcessQueue_Tick);
			// 
			// ssStatus
			// 
			this.ssStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ssStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
			this.ssStatus.Location = new System.Drawing.Point(0, 270);
			this.ssStatus.Name = "ssStatus";
			this.ssStatus.ShowItemToolTips = true;
			this.ssStatus.Size = new System.Drawing.Size(320, 22);
			this.ssStatus.TabIndex = 9;
			this.ssStatus.DoubleClick += new System.EventHandler(this.ssStatus_DoubleClick);
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
			// 
			// epIpAddress
			// 
			this.epIpAddress.ContainerControl = this;
			// 
			// timerDisconnect
			// 
			this.timerDisconnect.Enabled = true;
			this.timerDisconnect.Interval = 1000;
			this.timerDisconnect.Tick += new System.EventHandler(this.timerDisconnect_Tick);
			// 
			// cbVerbose
			// 
			this.cbVerbose.AutoSize = true;
			this.cbVerbose.Location = new System.Drawing.Point(328, 8);
			this.cbVerbose.Name = "cbVerbose";
			this.cbVerbose.Size = new System.Drawing.Size(82, 17);
			this.cbVerbose.TabIndex = 11;
			this.cbVerbose.Text = "Verbose log";
			this.cbVerbose.UseVisualStyleBackColor = true;
			this.cbVerbose.Visible = false;
			this.cbVerbose.CheckedChanged += new System.EventHandler(this.cbVerbose_CheckedChanged);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiCopy,
            this.aboutToolStripMenuItem,
            this.openInBrowserToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(162, 70);
			// 
			// tsmiCopy
			// 
			this.tsmiCopy.Name = "tsmiCopy";
			this.tsmiCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.tsmiCopy.Size = new System.Drawing.Size(161, 22);
			this.tsmiCopy.Text = "Copy";
			this.tsmiCopy.Click += new System.EventHandler(this.tsmiCopy_Click);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// openInBrowserToolStripMenuItem
			// 
			this.openInBrowserToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.webToolStripMenuItem,
            this.xmlToolStripMenuItem});
			this.openInBrowserToolStripMenuItem.Name = "openInBrowserToolStripMenuItem";
			this.openInBrowserToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.openInBrowserToolStripMenuItem.Text = "Open in browser";
			// 
			// webToolStripMenuItem
			// 
			this.webToolStripMenuItem.Name = "webToolStripMenuItem";
			this.webToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
			this.webToolStripMenuItem.Text = "Web";
			this.webToolStripMenuItem.Click += new System.EventHandler(this.webToolStripMenuItem_Click);
			// 
			// xmlToolStripMenuItem
			// 
			this.xmlToolStripMenuItem.Name = "xmlToolStripMenuItem";
			this.xmlToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
			this.xmlToolStripMenuItem.Text = "Xml";
			this.xmlToolStripMenuItem.Click += new System.EventHandler(this.xmlToolStripMenuItem_Click);
			// 
			// pbScreen
			// 
			this.pbScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pbScreen.BackColor = System.Drawing.Color.White;
			this.pbScreen.BackgroundImage = global::VeltaLix.Properties.Resources.JalmeNiaSplash;
			this.pbScreen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pbScreen.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbScreen.ImageLocation = "";
			this.pbScreen.Location = new System.Drawing.Point(0, 28);
			this.pbScreen.MinimumSize = new System.Drawing.Size(320, 240);
			this.pbScreen.Name = "pbScreen";
			this.pbScreen.Size = new System.Drawing.Size(320, 240);
			this.pbScreen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbScreen.TabIndex = 5;
			this.pbScreen.TabStop = false;
			this.pbScreen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbScreen_MouseDown);
			// 
			// tsMenu
			// 
			this.tsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.tscbPort,
            this.toolStripSeparator1,
            this.tsbConnectDisconnect,
            this.toolStripSeparator2,
            this.tsbSaveImage,
            this.toolStripSeparator3,
            this.tsbCrawl});
			this.tsMenu.Location = new System.Drawing.Point(0, 0);
			this.tsMenu.Name = "tsMenu";
			this.tsMenu.Size = new System.Drawing.Size(320, 25);
			this.tsMenu.TabIndex = 15;
			this.tsMenu.Text = "toolStrip1";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(32, 22);
			this.toolStripLabel1.Text = "Port:";
			// 
			// tscbPort
			// 
			this.tscbPort.Name = "tscbPort";
			this.tscbPort.Size = new System.Drawing.Size(100, 25);
			this.tscbPort.Sorted = true;
			this.tscbPort.DropDown += new System.EventHandler(this.tscbPort_DropDown);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbConnectDisconnect
			// 
			this.tsbConnectDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsbConnectDisconnect.Image = ((System.Drawing.Image)(resources.GetObject("tsbConnectDisconnect.Image")));
			this.tsbConnectDisconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbConnectDisconnect.Name = "tsbConnectDisconnect";
			this.tsbConnectDisconnect.Size = new System.Drawing.Size(56, 22);
			this.tsbConnectDisconnect.Text = "Connect";
			this.tsbConnectDisconnect.Click += new System.EventHandler(this.tsbConnectDisconnect_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbSaveImage
			// 
			this.tsbSaveImage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsbSaveImage.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveImage.Image")));
			this.tsbSaveImage.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSaveImage.Name = "tsbSaveImage";
			this.tsbSaveImage.Size = new System.Drawing.Size(71, 22);
			this.tsbSaveImage.Text = "Save Image";
			this.tsbSaveImage.Click += new System.EventHandler(this.tsbSaveImage_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbCrawl
			// 
			this.tsbCrawl.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsbCrawl.Image = ((System.Drawing.Image)(resources.GetObject("tsbCrawl.Image")));
			this.tsbCrawl.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCrawl.Name = "tsbCrawl";
			this.tsbCrawl.Size = new System.Drawing.Size(41, 19);
			this.tsbCrawl.Text = "Crawl";
			this.tsbCrawl.Click += new System.EventHandler(this.tsbCrawl_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(320, 292);
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.Controls.Add(this.cbVerbose);
			this.Controls.Add(this.tsMenu);
			this.Controls.Add(this.ssStatus);
			this.Controls.Add(this.pbScreen);
			this.Controls.Add(this.lbLog);
			this.DoubleBuffered = true;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(336, 330);
			this.Name = "MainForm";
			this.Text = "VeltaLix";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.ssStatus.ResumeLayout(false);
			this.ssStatus.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.epIpAddress)).EndInit();
			this.contextMenuStrip1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbScreen)).EndInit();
			this.tsMenu.ResumeLayout(false);
			this.tsMenu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.ListBox lbLog;
		private System.Windows.Forms.PictureBox pbScreen;
		private System.Windows.Forms.Timer timerProcessQueue;
		private System.Windows.Forms.StatusStrip ssStatus;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ErrorProvider epIpAddress;
		private System.Windows.Forms.Timer timerDisconnect;
		private System.Windows.Forms.CheckBox cbVerbose;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem tsmiCopy;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openInBrowserToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem webToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem xmlToolStripMenuItem;
		private System.Windows.Forms.ToolStrip tsMenu;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripComboBox tscbPort;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsbConnectDisconnect;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton tsbSaveImage;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton tsbCrawl;
	}
}
