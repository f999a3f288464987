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

        /// <summary>
        /// Another engine is loaded: the box completes keywords or SQL, and shows the SQL mode switch for an MDF.
        /// </summary>
        public void OnCurrentDllChanged()
        {
            InitializeAutoComplete();
            ChangeBtOpenSearchFormVisibility(UGController.IsDrsqlOpened);
            SetSearchModImage();
        }
    }
}
