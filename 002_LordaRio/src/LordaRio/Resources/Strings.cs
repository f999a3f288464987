/*
 * Exposes each user-visible text as a static read-only property that calls
 * ProductManager.ReadResource with a fixed path on every read. Nothing is cached, so a text
 * changes as soon as the loaded product resources do. The Mask properties are format strings whose
 * numbered placeholders their comments name. Colors reads no resource and returns system colours
 * instead. FontSize is the only value that is parsed and the only one with a default.
 */
using System.Drawing;
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    /// <summary>
    /// Texts of the product, read from the product XML under App/Strings.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Read from App/CompanyNameStr, which is outside the App/Strings branch that every other
        /// text here uses.
        /// </summary>
        public static string CompanyName
        {
            get { return ProductManager.ReadResource("App/CompanyNameStr"); }
        }

        /// <summary>
        /// Title for warning dialogs. Like every property here, it is read anew on each access.
        /// </summary>
        public static string WarningDialogTitle
        {
            get { return ProductManager.ReadResource("App/Strings/Common/WarningDialogTitle"); }
        }

        public static string HelpStartPage
        {
            get { return ProductManager.ReadResource("App/Strings/Common/HelpStartPage"); }
        }

        public static float FontSize
        {
            // Parsing with the invariant culture keeps "8.25" meaning 8.25 even where the comma is
            // the decimal separator. A missing entry gives 8.25, but a malformed one makes
            // float.Parse throw on every read.
            get { return float.Parse(ProductManager.ReadResourceDefault("App/Strings/Common/FontSize", "8.25"), System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// Error texts, read from App/Strings/Errors.
    /// </summary>
    public static class Errors
    {
        /// <summary>
        /// {0} is the file name of the missing library.
        /// </summary>
        public static string DllNotFoundMessageMask
        {
            get { return ProductManager.ReadResource("App/Strings/Errors/DllNotFoundMessageMask"); }
        }
    }

    /// <summary>
    /// Texts for dialogs, including the demo-limit message and its caption. Each is looked up again
    /// on every access.
    /// </summary>
    public static class Dialogs
    {
        public static string IconMissingMessage
        {
            get { return ProductManager.ReadResource("App/Strings/Dialogs/IconMissingMessage"); }
        }

        public static string Ok
        {
            get { return ProductManager.ReadResource("App/Strings/Dialogs/Ok"); }
        }

        /// <summary>
        /// {0} is the order page.
        /// </summary>
        public static string DemoLimitMessageText
        {
            get { return ProductManager.ReadResource("App/Strings/Dialogs/DemoLimitMessageText"); }
        }

        public static string DemoLimitMessageCaption
        {
            get { return ProductManager.ReadResource("App/Strings/Dialogs/DemoLimitMessageCaption"); }
        }
    }

    /// <summary>
    /// Captions for the Yes and No buttons. A dialog built after the resources change shows the new
    /// captions.
    /// </summary>
    public static class Buttons
    {
        public static string Yes
        {
            get { return ProductManager.ReadResource("App/Strings/Buttons/Yes"); }
        }

        public static string No
        {
            get { return ProductManager.ReadResource("App/Strings/Buttons/No"); }
        }
    }

    /// <summary>
    /// Messages shown when a file or database is closed by the user, and after failed injections.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// {0} is the file name.
        /// </summary>
        public static string FileClosedByUserMsgMask
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/FileClosedByUserMsgMask"); }
        }

        /// <summary>
        /// {0} is the database file name.
        /// </summary>
        public static string DatabaseClosedByUserMsgMask
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/DatabaseClosedByUserMsgMask"); }
        }

        /// <summary>
        /// This one has no placeholders, unlike the two masks above it.
        /// </summary>
        public static string InjectionFailedListMessage
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/InjectionFailedListMessage"); }
        }
    }

    /// <summary>
    /// Status bar texts.
    /// </summary>
    public static class UGStatusBar
    {
        public static string ReadyText
        {
            get { return ProductManager.ReadResource("App/Strings/UGStatusBar/ReadyText"); }
        }

        public static string StGetFileText
        {
            get { return ProductManager.ReadResource("App/Strings/UGStatusBar/StGetFileText"); }
        }
    }

    /// <summary>
    /// Texts for the tree control's search and collapse commands.
    /// </summary>
    public static class UGTreeControl
    {
        public static string SearchInMailboxText
        {
            get { return ProductManager.ReadResource("App/Strings/UGTreeControl/SearchInMailboxText"); }
        }

        public static string SearchInFolderText
        {
            get { return ProductManager.ReadResource("App/Strings/UGTreeControl/SearchInFolderText"); }
        }

        public static string CollapseAllMailboxesText
        {
            get { return ProductManager.ReadResource("App/Strings/UGTreeControl/CollapseAllMailboxesText"); }
        }

        public static string CollapseAllFoldersText
        {
            get { return ProductManager.ReadResource("App/Strings/UGTreeControl/CollapseAllFoldersText"); }
        }

        public static string ClearAllSelectionsText
        {
            get { return ProductManager.ReadResource("App/Strings/UGTreeControl/ClearAllSelectionsText"); }
        }
    }

    /// <summary>
    /// The colours of the data browser's controls.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Follows the system Window colour, so the tree matches the user's Windows colour scheme,
        /// not the product resources.
        /// </summary>
        public static Color TreeBackColor
        {
            get { return SystemColors.Window; }
        }

        public static Color FontColor
        {
            get { return SystemColors.WindowText; }
        }

        /// <summary>
        /// Button backgrounds follow the system control colour.
        /// </summary>
        public static Color ButtonBackColor
        {
            get { return SystemColors.Control; }
        }

        /// <summary>
        /// Same system colour as TreeBackColor, so text boxes and the tree always share one
        /// background.
        /// </summary>
        public static Color TextBoxBackColor
        {
            get { return SystemColors.Window; }
        }
    }

    /// <summary>
    /// Texts for the search combo box: its cue texts, scope labels and the cancel tooltip.
    /// </summary>
    public static class UGComboBox
    {
        public static string SearchCueText
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchCueText"); }
        }

        public static string SelectMailboxesToSearch
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SelectMailboxesToSearch"); }
        }

        public static string SelectFoldersToSearch
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SelectFoldersToSearch"); }
        }

        /// <summary>
        /// A prefix and a mask for the search scope text are both read here. SearchScopeMask's
        /// placeholders are listed in its own comment.
        /// </summary>
        public static string SearchScopePrefix
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchScopePrefix"); }
        }

        /// <summary>
        /// {0} is the first selected path, {1} the number of the other selected nodes.
        /// </summary>
        public static string SearchScopeMask
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchScopeMask"); }
        }

        public static string SearchCueEntireDb
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchCueEntireDb"); }
        }

        public static string SearchCueEntireFile
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchCueEntireFile"); }
        }

        public static string UserDefinedLocationsText
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/UserDefinedLocationsText"); }
        }

        public static string SearchForPostfix
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/SearchForPostfix"); }
        }

        public static string CancelSearchTooltip
        {
            get { return ProductManager.ReadResource("App/Strings/UGComboBox/CancelSearchTooltip"); }
        }
    }

    /// <summary>
    /// Texts for the search control's tooltip and its search-in label.
    /// </summary>
    public static class UGSearchControl
    {
        public static string StartSearchTooltip
        {
            get { return ProductManager.ReadResource("App/Strings/UGSearchControl/StartSearchTooltip"); }
        }

        public static string SearchInLabelText
        {
            get { return ProductManager.ReadResource("App/Strings/UGSearchControl/SearchInLabelText"); }
        }
    }
}
