namespace AutoUpdater
{
	partial class UpdateForm
	{
		private System.Windows.Forms.PictureBox iconBox;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.TextBox tbNotice;
		private System.Windows.Forms.CheckBox cbUpdateAutomatically;
		private System.Windows.Forms.CheckBox cbDontRemind;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lStatus;
		private System.Windows.Forms.Button bUpdate;
		private System.Windows.Forms.Button bCancel;

		private void InitializeComponent()
		{
			this.iconBox = new System.Windows.Forms.PictureBox();
			this.lVersion = new System.Windows.Forms.Label();
			this.tbNotice = new System.Windows.Forms.TextBox();
			this.cbUpdateAutomatically = new System.Windows.Forms.CheckBox();
			this.cbDontRemind = new System.Windows.Forms.CheckBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lStatus = new System.Windows.Forms.Label();
			this.bUpdate = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.iconBox)).BeginInit();
			this.SuspendLayout();
			//
			// iconBox
			//
			this.iconBox.Location = new System.Drawing.Point(12, 12);
			this.iconBox.Name = "iconBox";
			this.iconBox.Size = new System.Drawing.Size(32, 32);
			this.iconBox.TabStop = false;
			//
			// lVersion
			//
			this.lVersion.Location = new System.Drawing.Point(56, 12);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(336, 32);
			//
			// tbNotice
			//
			this.tbNotice.Location = new System.Drawing.Point(56, 50);
			this.tbNotice.Multiline = true;
			this.tbNotice.Name = "tbNotice";
			this.tbNotice.ReadOnly = true;
			this.tbNotice.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbNotice.Size = new System.Drawing.Size(336, 80);
			this.tbNotice.TabIndex = 4;
			//
			// cbUpdateAutomatically
			//
			this.cbUpdateAutomatically.Location = new System.Drawing.Point(56, 136);
			this.cbUpdateAutomatically.Name = "cbUpdateAutomatically";
			this.cbUpdateAutomatically.Size = new System.Drawing.Size(336, 20);
			this.cbUpdateAutomatically.TabIndex = 2;
			//
			// cbDontRemind
			//
			this.cbDontRemind.Location = new System.Drawing.Point(56, 158);
			this.cbDontRemind.Name = "cbDontRemind";
			this.cbDontRemind.Size = new System.Drawing.Size(336, 20);
			this.cbDontRemind.TabIndex = 3;
			//
			// progressBar
			//
			this.progressBar.Location = new System.Drawing.Point(12, 186);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(380, 16);
			//
			// lStatus
			//
			this.lStatus.Location = new System.Drawing.Point(12, 206);
			this.lStatus.Name = "lStatus";
			this.lStatus.Size = new System.Drawing.Size(380, 30);
			//
			// bUpdate
			//
			this.bUpdate.Location = new System.Drawing.Point(236, 240);
			this.bUpdate.Name = "bUpdate";
			this.bUpdate.Size = new System.Drawing.Size(75, 23);
			this.bUpdate.TabIndex = 0;
			this.bUpdate.UseVisualStyleBackColor = true;
			this.bUpdate.Click += new System.EventHandler(this.bUpdate_Click);
			//
			// bCancel
			//
			this.bCancel.Location = new System.Drawing.Point(317, 240);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 1;
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			//
			// UpdateForm
			//
			this.AcceptButton = this.bUpdate;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(404, 275);
			this.Controls.Add(this.iconBox);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.tbNotice);
			this.Controls.Add(this.cbUpdateAutomatically);
			this.Controls.Add(this.cbDontRemind);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lStatus);
			this.Controls.Add(this.bUpdate);
			this.Controls.Add(this.bCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.UpdateForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.iconBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
