using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    public sealed partial class UGSqlQuerySearchControl
    {
        /// <summary>
        /// The condition after WHERE.
        /// </summary>
        public string QueryText
        {
            get { return tbWhere.Text; }
            set { tbWhere.Text = value; }
        }

        /// <summary>
        /// Enter starts the search, unless the suggestion list takes it or the condition can't be searched.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return && !_sqlAutoComplete.Visible && btSearch.Enabled)
            {
                CheckStartSearch();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
