using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    /// <summary>
    /// Texts of the product, read from the product XML under App/Strings.
    /// </summary>
    public static class Common
    {
        public static string CompanyName
        {
            get { return ProductManager.ReadResource("App/CompanyNameStr"); }
        }

        public static string WarningDialogTitle
        {
            get { return ProductManager.ReadResource("App/Strings/Common/WarningDialogTitle"); }
        }

        public static string HelpStartPage
        {
            get { return ProductManager.ReadResource("App/Strings/Common/HelpStartPage"); }
        }
    }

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

    public static class Dialogs
    {
        public static string IconMissingMessage
        {
            get { return ProductManager.ReadResource("App/Strings/Dialogs/IconMissingMessage"); }
        }
    }
}
