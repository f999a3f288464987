using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes
{
    /// <summary>
    /// Request to open a file. Password is the password of a protected PST; ShowDeletedItemsMode also lists deleted items;
    /// TimeZone chooses how item dates are shown.
    /// </summary>
    public class OpenFileParams
    {
        public string FileName;
        public string Password;
        public bool UseCache;
        public bool ShowDeletedItemsMode;
        public TimeZones TimeZone;
        public bool CheckNetwork;
        public string LogsPath;
    }

    /// <summary>
    /// The kinds of search an engine offers.
    /// </summary>
    [System.Flags]
    public enum ProductFeatures
    {
        None = 0,
        Search = 1,
        SqlSearch = 2
    }
}
