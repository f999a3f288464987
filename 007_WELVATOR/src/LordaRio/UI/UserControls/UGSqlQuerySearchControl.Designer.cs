namespace LordaRio.UI.UserControls
{
    partial class UGSqlQuerySearchControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UGSqlQuerySearchControl));
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lWarning = new System.Windows.Forms.Label();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btClear = new System.Windows.Forms.Button();
            this.btSearch = new System.Windows.Forms.Button();
            this.lSql = new System.Windows.Forms.Label();
            this.lExample = new System.Windows.Forms.Label();
            this.pWhere = new System.Windows.Forms.Panel();
            this.tbWhere = new LordaRio.UI.Controls.RichTextBoxPlain();
            this.tlpMain.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.pWhere.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.lWarning, 0, 0);
            this.tlpMain.Controls.Add(this.tlpButtons, 0, 4);
            this.tlpMain.Controls.Add(this.lSql, 0, 1);
            this.tlpMain.Controls.Add(this.lExample, 0, 3);
            this.tlpMain.Controls.Add(this.pWhere, 0, 2);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 5;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.Size = new System.Drawing.Size(430, 448);
            this.tlpMain.TabIndex = 5;
            // 
            // lWarning
            // 
            this.lWarning.AutoSize = true;
            this.lWarning.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.lWarning.Location = new System.Drawing.Point(10, 5);
            this.lWarning.Margin = new System.Windows.Forms.Padding(10, 5, 10, 0);
            this.lWarning.MinimumSize = new System.Drawing.Size(0, 26);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(388, 26);
            this.lWarning.TabIndex = 0;
            this.lWarning.Text = "Warning: this search can be slow because it includes fields that are not indexed." +
    " Consider exporting the entire table and searching it locally.";
            // 
            // tlpButtons
            // 
            this.tlpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tlpButtons.AutoSize = true;
            this.tlpButtons.ColumnCount = 2;
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.Controls.Add(this.btClear, 1, 0);
            this.tlpButtons.Controls.Add(this.btSearch, 0, 0);
            this.tlpButtons.Location = new System.Drawing.Point(177, 412);
            this.tlpButtons.Margin = new System.Windows.Forms.Padding(3, 3, 7, 7);
            this.tlpButtons.Name = "tlpButtons";
            this.tlpButtons.RowCount = 1;
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpButtons.Size = new System.Drawing.Size(246, 29);
            this.tlpButtons.TabIndex = 4;
            // 
            // btClear
            // 
            this.btClear.AutoSize = true;
            this.btClear.Enabled = false;
            this.btClear.Location = new System.Drawing.Point(149, 3);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(94, 23);
            this.btClear.TabIndex = 5;
            this.btClear.Text = "&Clear";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btSearch
            // 
            this.btSearch.AutoSize = true;
            this.btSearch.Enabled = false;
            this.btSearch.Location = new System.Drawing.Point(3, 3);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(140, 23);
            this.btSearch.TabIndex = 4;
            this.btSearch.Text = "&Search";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // lSql
            // 
            this.lSql.AutoSize = true;
            this.lSql.Location = new System.Drawing.Point(10, 41);
            this.lSql.Margin = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.lSql.Name = "lSql";
            this.lSql.Size = new System.Drawing.Size(48, 13);
            this.lSql.TabIndex = 5;
            this.lSql.Text = "SELECT";
            // 
            // lExample
            // 
            this.lExample.AutoSize = true;
            this.lExample.Location = new System.Drawing.Point(10, 282);
            this.lExample.Margin = new System.Windows.Forms.Padding(10);
            this.lExample.Name = "lExample";
            this.lExample.Size = new System.Drawing.Size(409, 117);
            this.lExample.TabIndex = 6;
            this.lExample.Text = resources.GetString("lExample.Text");
            // 
            // pWhere
            // 
            this.pWhere.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pWhere.Controls.Add(this.tbWhere);
            this.pWhere.Location = new System.Drawing.Point(10, 64);
            this.pWhere.Margin = new System.Windows.Forms.Padding(10);
            this.pWhere.Name = "pWhere";
            this.pWhere.Padding = new System.Windows.Forms.Padding(1);
            this.pWhere.Size = new System.Drawing.Size(410, 198);
            this.pWhere.TabIndex = 7;
            this.pWhere.Paint += new System.Windows.Forms.PaintEventHandler(this.pWhere_Paint);
            // 
            // tbWhere
            // 
            this.tbWhere.AutoCompleteControl = null;
            this.tbWhere.BackColor = System.Drawing.SystemColors.Window;
            this.tbWhere.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbWhere.DetectUrls = false;
            this.tbWhere.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbWhere.Location = new System.Drawing.Point(1, 1);
            this.tbWhere.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
            this.tbWhere.Name = "tbWhere";
            this.tbWhere.Size = new System.Drawing.Size(408, 196);
            this.tbWhere.TabIndex = 2;
            this.tbWhere.Text = "";
            this.tbWhere.SelectionChanged += new System.EventHandler(this.tbWhere_SelectionChanged);
            this.tbWhere.TextChanged += new System.EventHandler(this.tbWhere_TextChanged);
            // 
            // UGSqlQuerySearchControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tlpMain);
            this.Name = "UGSqlQuerySearchControl";
            this.Size = new System.Drawing.Size(430, 448);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.tlpButtons.PerformLayout();
            this.pWhere.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lWarning;
        private System.Windows.Forms.TableLayoutPanel tlpButtons;
        private System.Windows.Forms.Button btClear;
        private System.Windows.Forms.Button btSearch;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.Label lSql;
        private System.Windows.Forms.Label lExample;
        private System.Windows.Forms.Panel pWhere;
        private UI.Controls.RichTextBoxPlain tbWhere;
    }
}
