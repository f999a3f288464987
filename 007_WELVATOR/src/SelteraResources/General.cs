/*
 * Static properties that each fetch one display text through ProductManager.ReadResource by a
 * slash-separated key. The key is always "App/Strings/", then the class path, then the property
 * name, so a nested class adds one segment, as UG.ProgressDialog does.
 */
using LordaRio.UI.Common;

namespace SelteraResources
{
    /// <summary>
    /// Texts shared by the wizard's windows, read from the product XML under App/Strings/General.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// Each getter calls ReadResource again on every read, and this class keeps nothing, so a
        /// caller that uses the text twice makes two lookups.
        /// </summary>
        public static string ErrorPrefix
        {
            get { return ProductManager.ReadResource("App/Strings/General/ErrorPrefix"); }
        }

        public static string WarningPrefix
        {
            get { return ProductManager.ReadResource("App/Strings/General/WarningPrefix"); }
        }

        public static string TipPrefix
        {
            get { return ProductManager.ReadResource("App/Strings/General/TipPrefix"); }
        }

        public static string MultipleFileWizard
        {
            get { return ProductManager.ReadResource("App/Strings/General/MultipleFileWizard"); }
        }
    }

    /// <summary>
    /// Texts of the data browser's older windows, read from the product XML under App/Strings/UG.
    /// </summary>
    public static class UG
    {
        /// <summary>
        /// A new text needs a key whose path and last segment match its entry in the resource. The
        /// key is a plain string, so a mistyped key is not caught at compile time and only shows
        /// when ReadResource runs.
        /// </summary>
        public static string ClearAll
        {
            get { return ProductManager.ReadResource("App/Strings/UG/ClearAll"); }
        }

        public static string IndexingPausedTip
        {
            get { return ProductManager.ReadResource("App/Strings/UG/IndexingPausedTip"); }
        }

        public static string LightIndexingSearchWarning
        {
            get { return ProductManager.ReadResource("App/Strings/UG/LightIndexingSearchWarning"); }
        }

        public static string InvalidDateRange
        {
            get { return ProductManager.ReadResource("App/Strings/UG/InvalidDateRange"); }
        }

        public static string IndexingIsDisabledResultIncomplete
        {
            get { return ProductManager.ReadResource("App/Strings/UG/IndexingIsDisabledResultIncomplete"); }
        }

        /// <summary>
        /// {0} is the query.
        /// </summary>
        public static string NoSearchResults
        {
            get { return ProductManager.ReadResource("App/Strings/UG/NoSearchResults"); }
        }

        public static string SearchIndexing
        {
            get { return ProductManager.ReadResource("App/Strings/UG/SearchIndexing"); }
        }

        /// <summary>
        /// Keys here carry the extra ProgressDialog segment under UG, so a text added to this class
        /// must sit under App/Strings/UG/ProgressDialog in the resource, not directly under UG.
        /// </summary>
        public static class ProgressDialog
        {
            public static string ReadSpeed
            {
                get { return ProductManager.ReadResource("App/Strings/UG/ProgressDialog/ReadSpeed"); }
            }

            public static string ElapsedTime
            {
                get { return ProductManager.ReadResource("App/Strings/UG/ProgressDialog/ElapsedTime"); }
            }
        }
    }
}
