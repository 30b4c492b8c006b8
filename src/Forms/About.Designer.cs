namespace VeltaLix.Forms {
	partial class About {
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
			this.lbTitle = new System.Windows.Forms.Label();
			this.lbVersion = new System.Windows.Forms.Label();
			this.lbCopyright = new System.Windows.Forms.Label();
			this.lbCompany = new System.Windows.Forms.Label();
			this.lbDescription = new System.Windows.Forms.Label();
			this.btOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbTitle
			// 
			this.lbTitle.AutoSize = true;
			this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lbTitle.Location = new System.Drawing.Point(12, 12);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(0, 16);
			this.lbTitle.TabIndex = 0;
			// 
			// lbVersion
			// 
			this.lbVersion.AutoSize = true;
			this.lbVersion.Location = new System.Drawing.Point(12, 40);
			this.lbVersion.Name = "lbVersion";
			this.lbVersion.Size = new System.Drawing.Size(0, 13);
			this.lbVersion.TabIndex = 1;
			// 
			// lbCopyright
			// 
			this.lbCopyright.AutoSize = true;
			this.lbCopyright.Location = new System.Drawing.Point(12, 62);
			this.lbCopyright.Name = "lbCopyright";
			this.lbCopyright.Size = new System.Drawing.Size(0, 13);
			this.lbCopyright.TabIndex = 2;
			// 
			// lbCompany
			// 
			this.lbCompany.AutoSize = true;
			this.lbCompany.Location = new System.Drawing.Point(12, 84);
			this.lbCompany.Name = "lbCompany";
			this.lbCompany.Size = new System.Drawing.Size(0, 13);
			this.lbCompany.TabIndex = 3;
			// 
			// lbDescription
			// 
			this.lbDescription.AutoSize = true;
			this.lbDescription.Location = new System.Drawing.Point(12, 106);
			this.lbDescription.Name = "lbDescription";
			this.lbDescription.Size = new System.Drawing.Size(0, 13);
			this.lbDescription.TabIndex = 4;
			// 
			// btOk
			// 
			this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOk.Location = new System.Drawing.Point(237, 136);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(75, 23);
			this.btOk.TabIndex = 5;
			this.btOk.Text = "OK";
			this.btOk.UseVisualStyleBackColor = true;
			// 
			// About
			// 
			this.AcceptButton = this.btOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btOk;
			this.ClientSize = new System.Drawing.Size(324, 171);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.lbDescription);
			this.Controls.Add(this.lbCompany);
			this.Controls.Add(this.lbCopyright);
			this.Controls.Add(this.lbVersion);
			this.Controls.Add(this.lbTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.Label lbVersion;
		private System.Windows.Forms.Label lbCopyright;
		private System.Windows.Forms.Label lbCompany;
		private System.Windows.Forms.Label lbDescription;
		private System.Windows.Forms.Button btOk;
	}
}
