namespace LordaRio.UI.UserControls
{
    partial class UGComboBox
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bStartSearchTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.pText = new System.Windows.Forms.Panel();
            this.cbSearchMod = new System.Windows.Forms.CheckBox();
            this.tSearchScope = new System.Windows.Forms.TextBox();
            this.tSearchQuery = new LordaRio.UI.Controls.RichTextBoxPlain();
            this.bStartSearch = new System.Windows.Forms.Button();
            this.pText.SuspendLayout();
            this.SuspendLayout();
            // 
            // pText
            // 
            this.pText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pText.BackColor = System.Drawing.SystemColors.Window;
            this.pText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pText.Controls.Add(this.cbSearchMod);
            this.pText.Controls.Add(this.tSearchScope);
            this.pText.Controls.Add(this.tSearchQuery);
            this.pText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pText.Location = new System.Drawing.Point(0, 0);
            this.pText.Name = "pText";
            this.pText.Size = new System.Drawing.Size(426, 27);
            this.pText.TabIndex = 3;
            // 
            // cbSearchMod
            // 
            this.cbSearchMod.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSearchMod.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbSearchMod.FlatAppearance.BorderSize = 0;
            this.cbSearchMod.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSearchMod.Location = new System.Drawing.Point(390, 2);
            this.cbSearchMod.Name = "cbSearchMod";
            this.cbSearchMod.Size = new System.Drawing.Size(30, 20);
            this.cbSearchMod.TabIndex = 6;
            this.cbSearchMod.UseVisualStyleBackColor = true;
            this.cbSearchMod.CheckedChanged += new System.EventHandler(this.cbSearchMod_CheckedChanged);
            this.cbSearchMod.Click += new System.EventHandler(this.cbSearchMod_Click);
            // 
            // tSearchScope
            // 
            this.tSearchScope.BackColor = System.Drawing.SystemColors.Window;
            this.tSearchScope.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tSearchScope.ForeColor = System.Drawing.SystemColors.GrayText;
            this.tSearchScope.Location = new System.Drawing.Point(3, 6);
            this.tSearchScope.Name = "tSearchScope";
            this.tSearchScope.ReadOnly = true;
            this.tSearchScope.Size = new System.Drawing.Size(126, 13);
            this.tSearchScope.TabIndex = 5;
            this.tSearchScope.Text = "Seach in";
            // 
            // tSearchQuery
            // 
            this.tSearchQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tSearchQuery.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tSearchQuery.Location = new System.Drawing.Point(135, 6);
            this.tSearchQuery.Name = "tSearchQuery";
            this.tSearchQuery.Size = new System.Drawing.Size(252, 13);
            this.tSearchQuery.TabIndex = 4;
            this.tSearchQuery.Text = "";
            // 
            // bStartSearch
            // 
            this.bStartSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bStartSearch.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.bStartSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bStartSearch.ImageIndex = 0;
            this.bStartSearch.Location = new System.Drawing.Point(425, 0);
            this.bStartSearch.Name = "bStartSearch";
            this.bStartSearch.Size = new System.Drawing.Size(31, 27);
            this.bStartSearch.TabIndex = 1;
            this.bStartSearch.UseVisualStyleBackColor = true;
            this.bStartSearch.Click += new System.EventHandler(this.bStartSearch_Click);
            // 
            // UGComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pText);
            this.Controls.Add(this.bStartSearch);
            this.Name = "UGComboBox";
            this.Size = new System.Drawing.Size(456, 28);
            this.pText.ResumeLayout(false);
            this.pText.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        
        private System.Windows.Forms.Button bStartSearch;
        private System.Windows.Forms.Panel pText;
        private Controls.RichTextBoxPlain tSearchQuery;
        private System.Windows.Forms.ToolTip bStartSearchTooltip;
        private System.Windows.Forms.TextBox tSearchScope;
        private WELVATOR.UserControls.UGSearchControl SearchControl { get; set; }
        private string Scope { get; set; }
        private readonly System.Windows.Forms.ToolTip _searchCueToolTip = new System.Windows.Forms.ToolTip();
        private System.Windows.Forms.CheckBox cbSearchMod;
    }
}
