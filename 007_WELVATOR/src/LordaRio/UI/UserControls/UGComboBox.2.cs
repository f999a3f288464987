namespace LordaRio.UI.UserControls
{
    public partial class UGComboBox
    {
        /// <summary>
        /// Puts the caret into the query box, which opens the advanced search.
        /// </summary>
        public void FocusQuery()
        {
            tSearchQuery.Focus();
        }
    }
}
