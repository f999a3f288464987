namespace WELVATOR.UserForms
{
  partial class UGHyperLinkForm
  {
    internal System.Windows.Forms.Button okButton;
    private System.Windows.Forms.PictureBox iconBox;
    private System.Windows.Forms.LinkLabel hyperLink;
    private System.Windows.Forms.Label lOnline;
    private System.Windows.Forms.Label lPhone;
    private System.Windows.Forms.Label lEmail;
    private System.Windows.Forms.LinkLabel hlEmail;
    private System.Windows.Forms.Label lPhoneNum;
    private System.Windows.Forms.Label simpleLabel;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UGHyperLinkForm));
      this.simpleLabel = new System.Windows.Forms.Label();
      this.okButton = new System.Windows.Forms.Button();
      this.iconBox = new System.Windows.Forms.PictureBox();
      this.hyperLink = new System.Windows.Forms.LinkLabel();
      this.lOnline = new System.Windows.Forms.Label();
      this.lPhone = new System.Windows.Forms.Label();
      this.lEmail = new System.Windows.Forms.Label();
      this.hlEmail = new System.Windows.Forms.LinkLabel();
      this.lPhoneNum = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.iconBox)).BeginInit();
      this.SuspendLayout();
      //
      // simpleLabel
      //
      this.simpleLabel.Location = new System.Drawing.Point(88, 9);
      this.simpleLabel.Name = "simpleLabel";
      this.simpleLabel.Size = new System.Drawing.Size(226, 73);
      this.simpleLabel.TabIndex = 0;
      this.simpleLabel.Text = "No data to recover detected.\r\n\r\nWant a professional second opinion by a data recovery expert? Order a paid file review at:";
      //
      // okButton
      //
      this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(265, 175);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "&OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.okButton_Click);
      //
      // iconBox
      //
      this.iconBox.Image = ((System.Drawing.Image)(resources.GetObject("iconBox.Image")));
      this.iconBox.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconBox.InitialImage")));
      this.iconBox.Location = new System.Drawing.Point(13, 9);
      this.iconBox.Name = "iconBox";
      this.iconBox.Size = new System.Drawing.Size(54, 50);
      this.iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.iconBox.TabIndex = 2;
      this.iconBox.TabStop = false;
      //
      // hyperLink
      //
      this.hyperLink.AutoSize = true;
      this.hyperLink.Location = new System.Drawing.Point(134, 82);
      this.hyperLink.Name = "hyperLink";
      this.hyperLink.Size = new System.Drawing.Size(165, 13);
      this.hyperLink.TabIndex = 3;
      this.hyperLink.TabStop = true;
      this.hyperLink.Text = "http://www.recoveryvendor.example/";
      this.hyperLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hyperLink_LinkClicked);
      //
      // lOnline
      //
      this.lOnline.AutoSize = true;
      this.lOnline.Location = new System.Drawing.Point(88, 82);
      this.lOnline.Name = "lOnline";
      this.lOnline.Size = new System.Drawing.Size(40, 13);
      this.lOnline.TabIndex = 4;
      this.lOnline.Text = "Online:";
      //
      // lPhone
      //
      this.lPhone.AutoSize = true;
      this.lPhone.Location = new System.Drawing.Point(88, 110);
      this.lPhone.Name = "lPhone";
      this.lPhone.Size = new System.Drawing.Size(41, 13);
      this.lPhone.TabIndex = 5;
      this.lPhone.Text = "Phone:";
      //
      // lEmail
      //
      this.lEmail.AutoSize = true;
      this.lEmail.Location = new System.Drawing.Point(88, 133);
      this.lEmail.Name = "lEmail";
      this.lEmail.Size = new System.Drawing.Size(35, 13);
      this.lEmail.TabIndex = 6;
      this.lEmail.Text = "Email:";
      //
      // hlEmail
      //
      this.hlEmail.AutoSize = true;
      this.hlEmail.Location = new System.Drawing.Point(134, 133);
      this.hlEmail.Name = "hlEmail";
      this.hlEmail.Size = new System.Drawing.Size(154, 13);
      this.hlEmail.TabIndex = 7;
      this.hlEmail.TabStop = true;
      this.hlEmail.Text = "support@recoveryvendor.example";
      this.hlEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hlEmail_LinkClicked);
      //
      // lPhoneNum
      //
      this.lPhoneNum.AutoSize = true;
      this.lPhoneNum.Location = new System.Drawing.Point(134, 110);
      this.lPhoneNum.Name = "lPhoneNum";
      this.lPhoneNum.Size = new System.Drawing.Size(41, 13);
      this.lPhoneNum.TabIndex = 8;
      this.lPhoneNum.Text = "Phone:";
      //
      // UGHyperLinkForm
      //
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(354, 215);
      this.Controls.Add(this.lPhoneNum);
      this.Controls.Add(this.hlEmail);
      this.Controls.Add(this.lEmail);
      this.Controls.Add(this.lPhone);
      this.Controls.Add(this.lOnline);
      this.Controls.Add(this.hyperLink);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.iconBox);
      this.Controls.Add(this.simpleLabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Location = new System.Drawing.Point(12, 12);
      this.MinimumSize = new System.Drawing.Size(360, 205);
      this.Name = "UGHyperLinkForm";
      ((System.ComponentModel.ISupportInitialize)(this.iconBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
