namespace UiCommon.src
{
    /// <summary>
    /// A main window of the product that takes part in the update channel with update.exe.
    /// </summary>
    public interface IAutoUpdateMainForm
    {
        /// <summary>
        /// The updater asks the program to close ("[Close]") before it installs.
        /// </summary>
        void CloseToUpdate();

        void SetUpdateFormOwner();

        void CheckUpdaterExitCode();

        void SetCheckForUpdateState();

        /// <param name="value">"1" when the product updates automatically, else "0".</param>
        void RefreshAutoUpdateFlag(string value);
    }
}
