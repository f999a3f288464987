namespace WELVATOR
{
    partial class UGProgressDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lStatusText = new System.Windows.Forms.Label();
            this.lReadSpeed = new System.Windows.Forms.Label();
            this.lTimeElapsed = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.bClose = new System.Windows.Forms.Button();
            this.cbShowDialog = new System.Windows.Forms.CheckBox();
            this.lReadSpeedValue = new System.Windows.Forms.Label();
            this.lTimeElapsedValue = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lStatusText
            // 
            this.lStatusText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lStatusText.Location = new System.Drawing.Point(19, 19);
            this.lStatusText.Margin = new System.Windows.Forms.Padding(10);
            this.lStatusText.Name = "lStatusText";
            this.lStatusText.Size = new System.Drawing.Size(369, 31);
            this.lStatusText.TabIndex = 0;
            this.lStatusText.Text = "Status Text";
            // 
            // lReadSpeed
            // 
            this.lReadSpeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lReadSpeed.AutoSize = true;
            this.lReadSpeed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lReadSpeed.Location = new System.Drawing.Point(19, 56);
            this.lReadSpeed.Margin = new System.Windows.Forms.Padding(10);
            this.lReadSpeed.Name = "lReadSpeed";
            this.lReadSpeed.Size = new System.Drawing.Size(79, 15);
            this.lReadSpeed.TabIndex = 0;
            this.lReadSpeed.Text = "Read Speed:";
            // 
            // lTimeElapsed
            // 
            this.lTimeElapsed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lTimeElapsed.AutoSize = true;
            this.lTimeElapsed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lTimeElapsed.Location = new System.Drawing.Point(19, 75);
            this.lTimeElapsed.Margin = new System.Windows.Forms.Padding(10);
            this.lTimeElapsed.Name = "lTimeElapsed";
            this.lTimeElapsed.Size = new System.Drawing.Size(89, 15);
            this.lTimeElapsed.TabIndex = 0;
            this.lTimeElapsed.Text = "Elapsed Time: ";
            // 
            // pbProgress
            // 
            this.pbProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbProgress.Location = new System.Drawing.Point(22, 105);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(366, 23);
            this.pbProgress.TabIndex = 1;
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.bClose.Location = new System.Drawing.Point(313, 134);
            this.bClose.Margin = new System.Windows.Forms.Padding(3, 3, 10, 10);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 2;
            this.bClose.Text = "&Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            this.bClose.AutoSize = true;
            // 
            // cbShowDialog
            // 
            this.cbShowDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbShowDialog.AutoSize = true;
            this.cbShowDialog.Checked = true;
            this.cbShowDialog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowDialog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbShowDialog.Location = new System.Drawing.Point(22, 138);
            this.cbShowDialog.Margin = new System.Windows.Forms.Padding(3, 3, 3, 10);
            this.cbShowDialog.Name = "cbShowDialog";
            this.cbShowDialog.Size = new System.Drawing.Size(108, 19);
            this.cbShowDialog.TabIndex = 3;
            this.cbShowDialog.Text = "S&how the dialog next time";
            this.cbShowDialog.UseVisualStyleBackColor = true;
            this.cbShowDialog.CheckedChanged += new System.EventHandler(this.cbShowDialog_CheckedChanged);
            // 
            // lReadSpeedValue
            // 
            this.lReadSpeedValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lReadSpeedValue.AutoSize = true;
            this.lReadSpeedValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lReadSpeedValue.Location = new System.Drawing.Point(128, 56);
            this.lReadSpeedValue.Margin = new System.Windows.Forms.Padding(10);
            this.lReadSpeedValue.Name = "lReadSpeedValue";
            this.lReadSpeedValue.Size = new System.Drawing.Size(99, 15);
            this.lReadSpeedValue.TabIndex = 0;
            this.lReadSpeedValue.Text = "readSpeedValue";
            // 
            // lTimeElapsedValue
            // 
            this.lTimeElapsedValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lTimeElapsedValue.AutoSize = true;
            this.lTimeElapsedValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lTimeElapsedValue.Location = new System.Drawing.Point(128, 75);
            this.lTimeElapsedValue.Margin = new System.Windows.Forms.Padding(10);
            this.lTimeElapsedValue.Name = "lTimeElapsedValue";
            this.lTimeElapsedValue.Size = new System.Drawing.Size(110, 15);
            this.lTimeElapsedValue.TabIndex = 0;
            this.lTimeElapsedValue.Text = "elapsedTimeValue";
            // 
            // UGProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(407, 176);
            this.ControlBox = false;
            this.Controls.Add(this.cbShowDialog);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lTimeElapsed);
            this.Controls.Add(this.lTimeElapsedValue);
            this.Controls.Add(this.lReadSpeedValue);
            this.Controls.Add(this.lReadSpeed);
            this.Controls.Add(this.lStatusText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UGProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UGProgressDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lStatusText;
        private System.Windows.Forms.Label lReadSpeed;
        private System.Windows.Forms.Label lTimeElapsed;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Button bClose;
        public System.Windows.Forms.CheckBox cbShowDialog;
        private System.Windows.Forms.Label lReadSpeedValue;
        private System.Windows.Forms.Label lTimeElapsedValue;
    }
}
