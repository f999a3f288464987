using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The product as the programs see it: resources, name and paths, links, option flags and the
    /// licence helpers, over XmlManager.
    /// </summary>
    public static class ProductManager
    {
        public class Language
        {
            public string Abbreviation;
            public string Desc;
            public string Name;
        }

        #region Product

        /// <summary>
        /// Set by the data browser before XmlManager is initialized: the product is then "pelnerix".
        /// </summary>
        public static bool ReturnMainForm { get; set; }

        public static string InternalProductHandle
        {
            get { return XmlManager.Product; }
        }

        public static string ProductName
        {
            get { return ReadResource("Common/ProductName"); }
        }

        public static string ProductPath()
        {
            return XmlManager.ProductPath(InternalProductHandle);
        }

        public static string ProductPath(string product)
        {
            return XmlManager.ProductPath(product);
        }

        public static void InitializeUpdater(string mainExePath, string updaterDir, string product)
        {
            XmlManager.InitializeUpdater(mainExePath, updaterDir, product);
        }

        public static void LoadXmlDocuments()
        {
            XmlManager.LoadXmlDocuments(InternalProductHandle);
        }

        public static string ReadBuildVersion()
        {
            return XmlManager.ReadBuildVersion();
        }

        /// <summary>
        /// The first two parts of the build version: "2.1.0.15" gives "2.1".
        /// </summary>
        public static string ShortBuildVersion
        {
            get
            {
                string[] parts = ReadBuildVersion().Split('.');
                return parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0];
            }
        }

        /// <summary>
        /// The log folder, ending in a directory separator.
        /// </summary>
        public static string GetLogFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                XmlManager.Product ?? "LordaRio", "Logs") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The folder where the engines keep their temporary database of the opened file.
        /// </summary>
        public static string GetTempDatabaseFolder()
        {
            return Path.Combine(Path.GetTempPath(), XmlManager.Product ?? "LordaRio");
        }

        /// <summary>
        /// Deletes the engine's temporary database and the product's log files, so that the next opening reads the
        /// file anew; the log starts again.
        /// </summary>
        public static void RemoveLogAndTempDatabase()
        {
            string temp = GetTempDatabaseFolder();
            if (Directory.Exists(temp))
            {
                Directory.Delete(temp, true);
            }
            Logger.Clear();
            Logger.Log(LogType.Info, "[ProductManager]Log and temporary database removed: " + temp);
        }

        public static string GlobalIniPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ReadResourceDefault("Common/CompanyName", "LordaRio") + ".ini");
            }
        }

        #endregion

        #region Resources

        /// <summary>
        /// The resource, or XmlManager.NotFoundResource when there is none.
        /// </summary>
        public static string ReadResource(string path)
        {
            string value;
            XmlManager.Resource(XmlManager.Product, path, out value);
            return value;
        }

        public static bool ReadResource(string path, out string value)
        {
            return XmlManager.Resource(XmlManager.Product, path, out value);
        }

        public static string ReadResourceDefault(string path, string defaultValue)
        {
            return ReadResourceDefault(XmlManager.Product, path, defaultValue);
        }

        public static string ReadResourceDefault(string product, string path, string defaultValue)
        {
            string value;
            return XmlManager.Resource(product, path, out value) ? value : defaultValue;
        }

        /// <summary>
        /// "1" and "true" are true; anything else is false.
        /// </summary>
        public static bool ConvertResourceStringToBoolean(string value)
        {
            value = (value ?? "").Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool CheckBooleanResource(string path)
        {
            return ConvertResourceStringToBoolean(ReadResourceDefault(path, "0"));
        }

        public static string SupportUrl
        {
            get { return ReadResourceDefault("Common/SupportUrl", ""); }
        }

        public static string ProductUrl
        {
            get { return ReadResourceDefault("Common/ProductUrl", ""); }
        }

        public static string OrderUrl
        {
            get { return ReadResourceDefault("Common/OrderUrl", ""); }
        }

        #endregion

        #region Options

        public static bool AutoUpdatesEnable
        {
            get { return CheckBooleanResource("Options/AutoUpdatesEnable"); }
        }

        public static bool CheckActivationServerResponse
        {
            get { return CheckBooleanResource("Options/CheckActivationServerResponse"); }
        }

        public static bool UseCustomLicenseMode
        {
            get { return CheckBooleanResource("Options/UseCustomLicenseMode"); }
        }

        /// <summary>
        /// The engine may be asked to read the opened file again instead of asking the user.
        /// </summary>
        public static bool CanReloadFile
        {
            get { return CheckBooleanResource("Options/CanReloadFile"); }
        }

        public static bool CreateNewMailboxEnabled
        {
            get { return CheckBooleanResource("Options/CreateNewMailboxEnabled"); }
        }

        /// <summary>
        /// Set once an error the program can't go on from has been shown.
        /// </summary>
        public static bool CriticalErrorOccured { get; set; }

        public static bool ShowLmLabelLicense
        {
            get { return CheckBooleanResource("Options/ShowLmLabelLicense"); }
        }

        public static bool ShowDetailBuildVersionInAboutForm
        {
            get { return CheckBooleanResource("Options/ShowDetailBuildVersionInAboutForm"); }
        }

        #endregion

        #region Licence

        public static bool ExpirationNotifyShown { get; set; }

        /// <summary>
        /// Time of the licence check.
        /// </summary>
        public static DateTime GetDateTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// True when only the demo edition of the product's engine is installed.
        /// </summary>
        public static bool IsDemo
        {
            get { return GetDllVersion(InternalProductHandle) <= 0; }
        }

        /// <summary>
        /// A product is licensed in this installation when the product XML gives it a product code.
        /// </summary>
        public static bool IsLicensedProduct(string handle)
        {
            return XmlManager.ResourceExists(InternalProductHandle, "Options/ProductCodes/" + handle);
        }

        /// <summary>
        /// Path of the product's engine in directory: the full edition ("df", then "dll") before the demo
        /// edition ("dd", then "demo"), as "pelnerixdd.dll".
        /// </summary>
        public static string GetDllName(string productLower, string directory)
        {
            foreach (string suffix in new[] { "df", "dll", "dd", "demo" })
            {
                string path = Path.Combine(directory, productLower + suffix + ".dll");
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException(string.Format(Resources.Errors.DllNotFoundMessageMask, productLower + "dd.dll"));
        }

        /// <summary>
        /// 1 when the full edition of the product's engine is beside the program, 0 for the demo
        /// edition, -1 when there is none.
        /// </summary>
        public static int GetDllVersion(string handle)
        {
            try
            {
                string dll = Path.GetFileNameWithoutExtension(GetDllName(handle, AppDomain.CurrentDomain.BaseDirectory));
                return dll.EndsWith("df") || dll.EndsWith("dll") ? 1 : 0;
            }
            catch (FileNotFoundException)
            {
                return -1;
            }
        }

        /// <summary>
        /// The licence the installed engine allows before any key: the demo edition, or a standard one.
        /// </summary>
        public static LicenseVersion GetDllLicenseVersion(object product)
        {
            return IsDemo ? LicenseVersion.DemoVersion : LicenseVersion.Standart;
        }

        /// <summary>
        /// Writes to the log that the licence manager has ended; true when it hands over to the data
        /// browser.
        /// </summary>
        public static void WriteTerminationInfo(bool toDataBrowser)
        {
            Logger.Log(LogType.Info, "[ProductManager]Licence manager ended" + (toDataBrowser ? ", back to the data browser" : ""));
            Logger.FlushXml();
        }

        #endregion

        public static void ShowOkForm(string text, string caption, IWin32Window owner, Icon icon, string url)
        {
            Logger.Log(LogType.Info, "[ProductManager]" + text);
            MessageBox.Show(owner, string.IsNullOrEmpty(url) ? text : text + Environment.NewLine + url, caption,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
