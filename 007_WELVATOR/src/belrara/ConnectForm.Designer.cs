namespace belrara
{
    partial class ConnectForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label HostLabel;
        private System.Windows.Forms.Label MailboxLabel;
        private System.Windows.Forms.Label UserNameLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox HostText;
        private System.Windows.Forms.TextBox MailboxText;
        private System.Windows.Forms.TextBox UserNameText;
        private System.Windows.Forms.TextBox PasswordText;
        private System.Windows.Forms.Button btConnect;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label splitLabel;
        private System.Windows.Forms.Label Error;
        private System.Windows.Forms.CheckBox UseCurUserCheckBox;
        private System.Windows.Forms.CheckBox UseImpersonationCkeckBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectForm));
            this.HostLabel = new System.Windows.Forms.Label();
            this.MailboxLabel = new System.Windows.Forms.Label();
            this.UserNameLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.HostText = new System.Windows.Forms.TextBox();
            this.MailboxText = new System.Windows.Forms.TextBox();
            this.UserNameText = new System.Windows.Forms.TextBox();
            this.PasswordText = new System.Windows.Forms.TextBox();
            this.btConnect = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.splitLabel = new System.Windows.Forms.Label();
            this.Error = new System.Windows.Forms.Label();
            this.UseCurUserCheckBox = new System.Windows.Forms.CheckBox();
            this.UseImpersonationCkeckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // HostLabel
            // 
            this.HostLabel.AutoSize = true;
            this.HostLabel.Location = new System.Drawing.Point(28, 28);
            this.HostLabel.Name = "HostLabel";
            this.HostLabel.Size = new System.Drawing.Size(194, 13);
            this.HostLabel.TabIndex = 0;
            this.HostLabel.Text = "&Host (ex.: contoso.com or 192.168.0.5):";
            // 
            // MailboxLabel
            // 
            this.MailboxLabel.AutoSize = true;
            this.MailboxLabel.Location = new System.Drawing.Point(28, 224);
            this.MailboxLabel.Name = "MailboxLabel";
            this.MailboxLabel.Size = new System.Drawing.Size(281, 13);
            this.MailboxLabel.TabIndex = 8;
            this.MailboxLabel.Text = "Mailbox Owner SMTP Add&ress (ex.: user1@contoso.com):";
            this.MailboxLabel.Visible = false;
            // 
            // UserNameLabel
            // 
            this.UserNameLabel.AutoSize = true;
            this.UserNameLabel.Location = new System.Drawing.Point(28, 103);
            this.UserNameLabel.Name = "UserNameLabel";
            this.UserNameLabel.Size = new System.Drawing.Size(151, 13);
            this.UserNameLabel.TabIndex = 3;
            this.UserNameLabel.Text = "User L&ogon Name (ex.: user1):";
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(28, 151);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(56, 13);
            this.PasswordLabel.TabIndex = 5;
            this.PasswordLabel.Text = "&Password:";
            // 
            // HostText
            // 
            this.HostText.Location = new System.Drawing.Point(31, 44);
            this.HostText.Name = "HostText";
            this.HostText.Size = new System.Drawing.Size(327, 20);
            this.HostText.TabIndex = 1;
            this.HostText.TextChanged += new System.EventHandler(this.HostText_TextChanged);
            // 
            // MailboxText
            // 
            this.MailboxText.Location = new System.Drawing.Point(31, 240);
            this.MailboxText.Name = "MailboxText";
            this.MailboxText.Size = new System.Drawing.Size(327, 20);
            this.MailboxText.TabIndex = 9;
            this.MailboxText.Visible = false;
            // 
            // UserNameText
            // 
            this.UserNameText.Location = new System.Drawing.Point(31, 119);
            this.UserNameText.Name = "UserNameText";
            this.UserNameText.Size = new System.Drawing.Size(327, 20);
            this.UserNameText.TabIndex = 4;
            this.UserNameText.TextChanged += new System.EventHandler(this.UserNameText_TextChanged);
            // 
            // PasswordText
            // 
            this.PasswordText.Location = new System.Drawing.Point(31, 167);
            this.PasswordText.Name = "PasswordText";
            this.PasswordText.PasswordChar = '*';
            this.PasswordText.Size = new System.Drawing.Size(327, 20);
            this.PasswordText.TabIndex = 6;
            this.PasswordText.TextChanged += new System.EventHandler(this.PasswordText_TextChanged);
            // 
            // btConnect
            // 
            this.btConnect.Location = new System.Drawing.Point(175, 282);
            this.btConnect.Name = "btConnect";
            this.btConnect.Size = new System.Drawing.Size(100, 23);
            this.btConnect.TabIndex = 10;
            this.btConnect.Text = "&Connect";
            this.btConnect.UseVisualStyleBackColor = true;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(281, 282);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(100, 23);
            this.btCancel.TabIndex = 11;
            this.btCancel.Text = "Ca&ncel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // splitLabel
            // 
            this.splitLabel.AutoSize = true;
            this.splitLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 0.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.splitLabel.Location = new System.Drawing.Point(-17, 268);
            this.splitLabel.Name = "splitLabel";
            this.splitLabel.Size = new System.Drawing.Size(416, 4);
            this.splitLabel.TabIndex = 10;
            this.splitLabel.Text = resources.GetString("splitLabel.Text");
            // 
            // Error
            // 
            this.Error.AutoSize = true;
            this.Error.Location = new System.Drawing.Point(28, 9);
            this.Error.MaximumSize = new System.Drawing.Size(366, 0);
            this.Error.Name = "Error";
            this.Error.Size = new System.Drawing.Size(0, 13);
            this.Error.TabIndex = 11;
            // 
            // UseCurUserCheckBox
            // 
            this.UseCurUserCheckBox.AutoSize = true;
            this.UseCurUserCheckBox.Location = new System.Drawing.Point(31, 74);
            this.UseCurUserCheckBox.Name = "UseCurUserCheckBox";
            this.UseCurUserCheckBox.Size = new System.Drawing.Size(185, 17);
            this.UseCurUserCheckBox.TabIndex = 2;
            this.UseCurUserCheckBox.Text = "&Use current Windows credentials ";
            this.UseCurUserCheckBox.UseVisualStyleBackColor = true;
            this.UseCurUserCheckBox.CheckedChanged += new System.EventHandler(this.UseCurUserCheckBox_CheckedChanged);
            // 
            // UseImpersonationCkeckBox
            // 
            this.UseImpersonationCkeckBox.AutoSize = true;
            this.UseImpersonationCkeckBox.Location = new System.Drawing.Point(31, 199);
            this.UseImpersonationCkeckBox.Name = "UseImpersonationCkeckBox";
            this.UseImpersonationCkeckBox.Size = new System.Drawing.Size(314, 17);
            this.UseImpersonationCkeckBox.TabIndex = 7;
            this.UseImpersonationCkeckBox.Text = "Connect to a different mailbox using Exchange &Impersonation\r\n";
            this.UseImpersonationCkeckBox.UseVisualStyleBackColor = true;
            this.UseImpersonationCkeckBox.CheckedChanged += new System.EventHandler(this.UseImpersonationCkeckBox_CheckedChanged);
            // 
            // ConnectForm
            // 
            this.AcceptButton = this.btConnect;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(393, 314);
            this.Controls.Add(this.UseImpersonationCkeckBox);
            this.Controls.Add(this.UseCurUserCheckBox);
            this.Controls.Add(this.Error);
            this.Controls.Add(this.splitLabel);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btConnect);
            this.Controls.Add(this.PasswordText);
            this.Controls.Add(this.UserNameText);
            this.Controls.Add(this.MailboxText);
            this.Controls.Add(this.HostText);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.UserNameLabel);
            this.Controls.Add(this.MailboxLabel);
            this.Controls.Add(this.HostLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Exchange Server Mailbox";
            this.Load += new System.EventHandler(this.ConnectForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
