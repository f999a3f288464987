/*
 * Manages two XML documents per product: a signed application resource file found next to the
 * product's executable, and a per-user copy under the common application data folder that holds
 * writable settings. Initialize or InitializeUpdater must run first. They set Product and the
 * installation root, load the app document, derive the user folder from the company name, and then
 * load or create the user document. Reads go through Resource, which routes a slash path by its
 * first segment to one of the two documents; a read for another product swaps both shared
 * documents and restores the main product's afterwards. Writers such as ResourceSet,
 * SaveConnection and the recent-file, drive and directory lists edit the shared user document and
 * save it straight back to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common.Helpers;
using LordaRio.UI.Common.License;
using Newtonsoft.Json;

namespace LordaRio.UI.Common
{
    public static class XmlManager
    {
        /// <summary>
        /// Message for InvalidSignException, raised when the app file's signature check fails or
        /// when its Signed part has no User section to copy.
        /// </summary>
        public const string InvalidSignMessage =
            "The program was unable to load required XML data. \nPlease contact our support team.";

        /// <summary>
        /// Placed in Resource's out parameter before the lookup, so every false return after
        /// initialization (missing resource or failed signature of another product) leaves this
        /// marker.
        /// </summary>
        public const string NotFoundResource = "[NORESOURCE]";
        /// <summary>
        /// Root element name of both documents, the base name of both XML files and the name of the
        /// product folder under the user root; set only by the two initialize methods.
        /// </summary>
        public static string Product { get; private set; }
        /// <summary>
        /// Two directory levels above the executable; ProductPath searches its immediate
        /// subdirectories for other products.
        /// </summary>
        private static string _installationRoot;
        /// <summary>
        /// This field and _storedSignApp are written only by CalculateSign with overwrite true: the
        /// signature computed from the file and the one stored inside it, recorded even when they
        /// differ.
        /// </summary>
        private static string _realSignApp;
        private static string _storedSignApp;
        private const string ResourceFileExtension = ".xml";

        /// <summary>
        /// Путь относящийся ко всем пользовательским данным программы. В этой директории распологаются
        /// папки с данными для всех продуктов.
        /// </summary>
        private static string _userResourceRoot;
        /// <summary>
        /// App document of whichever product ReadResource is serving; normally Product's, but
        /// replaced for the length of a cross-product read.
        /// </summary>
        private static XmlDocumentEx _xmlDocApp;
        /// <summary>
        /// Shared user document; replaced by UserResourcesValidate and ResourceSet after they
        /// write, and saved in place by the list and connection writers.
        /// </summary>
        private static XmlDocumentEx _xmlDocUser;

        #region Messages

        private const string ResourceNotExistsMessage = "Resource does not exist.";

        /// <summary>
        /// Raised when the app XML file cannot be located on disk, either by the initializers or by
        /// CalculateSign.
        /// </summary>
        private const string XmlNotFoundMessage =
            "The required XML file was not found. Please reinstall the software. " +
            "\nIf the problem remains, please contact our support team.";

        #endregion

        #region XmlVariables
        /// <summary>
        /// Element and attribute names used inside the User section for saved connections; LogPath
        /// is also read and written as an attribute on recent-file entries.
        /// </summary>
        public const string ConnectionsTag = "Connections";
        public const string EsConnectionTag = "ESConnection";
        public const string SqlConnectionTag = "SQLConnection";
        public const string IdTag = "ID";
        public const string HostTag = "Host";
        public const string UserNameTag = "UserName";
        public const string PasswordTag = "Password";
        public const string MailboxOwnerAddressTag = "MailboxOwnerAddress";
        public const string UseImpersonationTag = "UseImpersonation";
        public const string LogFilesPathTag = "LogPath";
        #endregion

        /// <summary>
        /// One entry of User/RecentFiles; LogFilesPath stays null unless the entry's first
        /// attribute is a non-empty LogPath.
        /// </summary>
        public struct RecentFile 
        {
            public string FileName;
            public string LogFilesPath;
        }

        /// <summary>
        /// Язык локализации для продуктов. Будьте внимательны - это свойство является ссылкой на UserSetting и напрямую влияет на все продукты.
        /// </summary>
        public static string CurrentLanguage { get; set; }
        /// <summary>
        /// Предыдущий язык локализации для продуктов. Будьте внимательны - это свойство является ссылкой на UserSetting и напрямую влияет на все продукты.
        /// </summary>
        public static string PreviousLanguage { get; set; }

        /// <summary>
        /// Set at the start of either initializer, before anything is loaded, so it stays true even
        /// when loading then throws.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The installation root is the parent of the executable's folder: for
        /// C:\Apps\Prod\bin\prod.exe it is C:\Apps\Prod. The app document must be loaded before
        /// Resource can read the company name, and the user root must be set before LoadUserXml
        /// builds the user file path.
        /// </summary>
        public static void Initialize(string exePath)
        {

            IsInitialized = true;
            Product = CommonUtils.GetProductFromExe(exePath);

            // When ProductManager.ReturnMainForm is set, the product found from the executable is
            // replaced by a fixed product name, and every later path and XPath uses that name.
            if (ProductManager.ReturnMainForm)
            {
                Product = "pelnerix";
            }
            
            // Every initialization resets the language to "en" and makes the previous language
            // equal to it.
            CurrentLanguage = "en";
            PreviousLanguage = CurrentLanguage;
            _installationRoot = Path.GetDirectoryName(exePath);
            _installationRoot = Path.GetDirectoryName(_installationRoot);
            // Throws XmlNotFoundException if the app file is missing and InvalidSignException if
            // the signature check fails, so nothing after this line runs on a bad file.
            LoadAppXml(Product);
            string company;
            // A missing CompanyName is treated as an empty name, and the folder still gets its
            // hash suffix.
            if(!Resource(Product, "Common/CompanyName", out company))
                company = "";
            // Folder name is the company name, a dot, then the first 8 hex characters of the MD5
            // of its lowercase form; for "Acme" that is "Acme." plus 8 hex digits, and with no
            // company name only the 8 digits remain.
            var companyFolder = (company == "" ? "" : company + ".") + CreateMd5Hash(company.ToLower()).Substring(0, 8);
            var allUserApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Joined with the platform separator rather than Path.Combine; GetUserResourceFilePath
            // then appends product\product.xml to this root.
            _userResourceRoot = allUserApp + Path.DirectorySeparatorChar + companyFolder;
            // May create the user file from the app file's Signed/User section when it does not
            // exist yet.
            LoadUserXml(Product);
        }

        /// <summary>
        /// Specific initialization for updater.
        /// In this case we shoud pass paths to the XMLs.
        /// </summary>
        /// <param name="mainPath">Path to the app directory</param>
        /// <param name="updatePath">Path to the updates directory</param>
        /// <param name="product">Product</param>
        public static void InitializeUpdater(string mainPath, string updatePath, string product)
        {
            // Same state as Initialize, except that the product is given and the app XML comes
            // from the update folder.
            IsInitialized = true;
            Product = product;
            CurrentLanguage = "en";
            PreviousLanguage = CurrentLanguage;
            // mainPath is treated like an executable path: the installation root becomes the
            // parent of its directory.
            _installationRoot = Path.GetDirectoryName(mainPath);
            _installationRoot = Path.GetDirectoryName(_installationRoot);

            // The app document is read from updatePath, and its signature is not checked here,
            // unlike in LoadAppXml.
            string xmlPath = Path.Combine(updatePath, product + ResourceFileExtension);
            if (string.IsNullOrEmpty(xmlPath) || !File.Exists(xmlPath))
                throw new XmlNotFoundException(XmlNotFoundMessage);
            // Later calls that locate files (CalculateSign, ProductPath, UserResourcesValidate)
            // still use the installation root, not updatePath.
            _xmlDocApp = LoadDocument(xmlPath);

            string company;
            if (!Resource(Product, "Common/CompanyName", out company))
                company = "";
            var companyFolder = (company == "" ? "" : company + ".") + CreateMd5Hash(company.ToLower()).Substring(0, 8);
            var allUserApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _userResourceRoot = allUserApp + Path.DirectorySeparatorChar + companyFolder;
            LoadUserXml(Product);
        }

        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the ASCII bytes of input; Encoding.ASCII
        /// turns any non-ASCII character into '?' before hashing.
        /// </summary>
        private static string CreateMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();
            byte[] data = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5Hash.ComputeHash(data);
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each of the 16 digest bytes as two lowercase hex digits, so the
                // result always has 32 characters and Substring(0, 8) in the initializers stays in
                // range.
                sBuilder.Append(hash[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Читает ресурс. 
        /// </summary>
        /// <param name="product">Продукт.</param>
        /// <param name="resource">Запрашиваемый ресурс.</param>
        /// <param name="result">Если успешно - результат, если не успешно - причина провала.</param>
        /// <returns>True - если успешно.</returns>
        public static bool Resource(string product, string resource, out string result)
        {
            // In the Visual Studio designer the method returns false with "DesignMode" and never
            // touches the documents, so forms can render without Initialize.
            if (CommonUtils.IsDesignMode)
            {//we are in Visual Studio single project designer mode
                result = "DesignMode";
                return false;
            }
            // Unlike a missing resource, a missing initialization is thrown rather than reported
            // through the return value.
            if (!IsInitialized)
            {
                throw new Exception(
                    "XmlManager was not initialized. Initialize method must be called before reading resources.");
            }

            result = NotFoundResource;
            // ResourceExists does a counting read and ReadResource reads again, so for another
            // product the documents are swapped in and restored twice per call.
            if (ResourceExists(product, resource))
            {
                // The main product's signature was checked when it was loaded; other products are
                // checked again from disk on every call.
                if (product != Product)
                {
                    //проверяем подпись у других продуктов
                    if (!IsResourcesValid(product))
                        return false;
                }
                // ReadResource can still throw ResourceNotExistsException or InvalidSignException
                // here (for example while swapping documents), and these propagate to the caller.
                result = ReadResource(product, resource, false, false);
                return true;
            }
            //если ресурс не найден - просто сообщаем об этом в лог ошибок и возвращем результат [NORESOURCE]
            Logger.Log(LogType.Warning, $"[WARNING]Resource {resource} doesn't exist.");
            return false;
        }

        /// <summary>
        /// Checks the signature of the product's app file on disk without changing the recorded
        /// signatures or the loaded documents.
        /// </summary>
        public static bool IsResourcesValid(string product)
        {
            return CalculateSign(product, false);
        }

        /// <summary>
        /// Reads the product's app file from disk on its own, independent of the loaded documents.
        /// It returns true only when the Signed element exists, the raw text holds exactly one
        /// match of the Signed pattern, and GetSign of that matched text equals the inner XML of
        /// Signature. With overwrite, both signatures are stored in the static fields.
        /// </summary>
        private static bool CalculateSign(string product, bool overwrite)
        {
            if (string.IsNullOrEmpty(product) || !File.Exists(GetAppResourceFilePath(product)))
                throw new XmlNotFoundException(XmlNotFoundMessage);
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(GetAppResourceFilePath(product));

            //Проверка актуальной подписи с сохраненной
            string path = "/" + product + "/Signed";
            XmlNode currentNode = xmlDoc.SelectSingleNode(path);
            if (currentNode != null)
            {
                path = "/" + product + "/Signature";

                currentNode = xmlDoc.SelectSingleNode(path);
                string signatureInXml = currentNode.InnerXml; //старая подпись

                //берем актуальную подпись
                string appResourceFileValue = File.ReadAllText(GetAppResourceFilePath(product));
                // Works on the raw file text, not the parsed DOM, so the signature covers the
                // exact characters including whitespace and comments. The opening tag must carry
                // exactly this desc attribute, and the greedy [\s\S]* runs to the last </Signed>.
                var signedPartRegex =
                    new Regex(
                        "<Signed desc=\"Signed part of the file.\">[\\s\\S]*</Signed>");
                MatchCollection signedPartCollection = signedPartRegex.Matches(appResourceFileValue);
                // Zero matches (different attribute text) or several matches both fall through to
                // false.
                if (signedPartCollection.Count == 1)
                {
                    string notStoredSignApp = GetSign(signedPartCollection[0].Value);
                    if (overwrite)
                    {
                        _storedSignApp = currentNode.InnerXml;
                        _realSignApp = notStoredSignApp;
                    }
                    // A plain ordinal string comparison; any difference in whitespace inside
                    // Signature makes it fail.
                    if (signatureInXml == notStoredSignApp)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads protection.dll from the executing assembly's directory and calls the static
        /// GetSign(string) of the named type by reflection, returning its string. A missing DLL is
        /// logged and thrown as FileNotFoundException, which CalculateSign passes on to its
        /// callers.
        /// </summary>
        private static string GetSign(string toSign)
        {
            string dllPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "protection.dll");
            if (!File.Exists(dllPath))
            {
                Logger.Log(LogType.Error,
                    $"GetSign failed. protection.dll not found. Path={dllPath}");
                throw new FileNotFoundException(string.Format(Errors.DllNotFoundMessageMask, "protection.dll"));
            }
            var asm = Assembly.LoadFrom(dllPath);
            var mi = asm.GetType("LordaRio.Protection.Signer").GetMethod("GetSign");
            string result = (string) mi.Invoke(null, new object[] {toSign});
            return result;
        }

        /// <summary>
        /// Asks ReadResource for a node count and returns true when it is above zero. Any exception
        /// yields false, including an unknown first segment, invalid XPath, or a signature failure
        /// while another product's documents are swapped in.
        /// </summary>
        public static bool ResourceExists(string product, string resource)
        {
            try
            {
                return Convert.ToInt32(ReadResource(product, resource, false, true)) > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// resource is a slash path whose first segment picks the document and base node. App reads
        /// under Signed/Localization/&lt;CurrentLanguage&gt;, User reads under the user root, and
        /// Common and Options read under Signed with the segment kept. For product P,
        /// "Common/CompanyName" evaluates "Common/CompanyName" relative to /P/Signed. In count mode
        /// the result is the number of matches as a string; otherwise one match gives its inner XML
        /// and several give their concatenated outer XML.
        /// </summary>
        private static string ReadResource(string product, string resource, bool xml, bool count)
        {
            //Формат ресурсов:
            //    <WebSDK>
            //        <Logon desc="Logon settings">
            //            <ExportServiceAddress></ExportServiceAddress>
            //        </Logon>

            string sxPath = "";
            string value = "";
            XmlDocument xmlDoc;
            try
            {
                // Swapping replaces both shared documents, so the finally block must reload the
                // main product's; LoadAppXml checks the signature on each load.
                if (product != Product) //загрузка документов для указанного продукта, если он отличается от основного
                {
                    LoadXmlDocuments(product);
                }
                // Only the first segment is inspected here; the full string, possibly altered
                // below, becomes the relative XPath.
                string[] resArr = resource.Split('/');

                //определяем в каком документе хранится ресурс
                switch (resArr[0])
                {
                    case "App":
                        xmlDoc = _xmlDocApp;
                        // Removes every occurrence of "App/", so "App/Menu/Open" becomes
                        // "Menu/Open" under the current language node.
                        resource = resource.Replace("App/", "");
                        sxPath = "/" + product + "/Signed/Localization/" + CurrentLanguage;
                        break;
                    case "User":
                        // A missing user file is rebuilt for the main Product via
                        // UserResourcesValidate, which also replaces _xmlDocUser.
                        if (!File.Exists(GetUserResourceFilePath(product)))
                            UserResourcesValidate(Product, true);
                        xmlDoc = _xmlDocUser;
                        // The "User/" prefix is kept, so "User/Theme" resolves to /P/User/Theme.
                        sxPath = "/" + product;
                        break;
                    case "Common":
                    case "Options":
                        xmlDoc = _xmlDocApp;
                        sxPath = "/" + product + "/Signed";
                        break;
                    default:
                        throw new ResourceNotExistsException(ResourceNotExistsMessage);
                }

                // A missing base node returns "0": in count mode that means absent, and in value
                // mode the caller receives the literal text "0".
                XmlNode currentNode = xmlDoc.SelectSingleNode(sxPath);
                if (currentNode == null)
                {
                    return "0";
                }
                value = "";
                // Trailing NUL characters are stripped before the path is evaluated as XPath
                // relative to the base node.
                XmlNodeList currentNodeList = currentNode.SelectNodes(resource.TrimEnd('\0'));

                if (count == true)
                {
                    return currentNodeList.Count.ToString(CultureInfo.InvariantCulture);
                }

                switch (currentNodeList.Count)
                {
                    case 0:
                        // Zero matches are thrown and then wrapped by the general catch below into
                        // a ResourceNotExistsException with an inner exception.
                        throw new ResourceNotExistsException(ResourceNotExistsMessage);
                    case 1:
                        string stringValue = currentNodeList[0].InnerXml;
                        // When the content is a single CDATA section, InnerText returns it without
                        // the markers.
                        if (stringValue.StartsWith("<![CDATA[") && stringValue.EndsWith("]]>"))
                        {
                            stringValue = currentNodeList[0].InnerText;
                        }
                        value = stringValue;

                        break;
                    default:
                        foreach (XmlNode xmlNode in currentNodeList)
                            value += xmlNode.OuterXml;
                        break;
                }
                // Only these three entities are unescaped. &amp; goes last so that "&amp;lt;"
                // becomes "&lt;" and not "<".
                if (!xml)
                {
                    value = value.Replace("&gt;", ">");
                    value = value.Replace("&lt;", "<");
                    value = value.Replace("&amp;", "&");
                }

                return value;
            }
            catch (InvalidSignException) //перехватываем ошибки подписи дальше по стеку
            {
                throw;
            }
            catch (Exception err) //все остальные исключения
            {
                throw new ResourceNotExistsException(ResourceNotExistsMessage, err);
            }
            finally
            {
                // Also runs after an exception; if this reload throws, that exception replaces the
                // one already in flight.
                if (product != Product)  //обратная загрузка документов для основного продукта
                {
                    LoadXmlDocuments(Product);
                }
            }

        }

        /// <summary>
        /// Locates the file through ProductPath, loads it into the shared field, and then has
        /// CalculateSign read the same file from disk again to verify it and record both
        /// signatures.
        /// </summary>
        private static void LoadAppXml(string product)
        {
            string xmlPath = GetAppResourceFilePath(product);

            if (string.IsNullOrEmpty(xmlPath) || !File.Exists(xmlPath))
                throw new XmlNotFoundException(XmlNotFoundMessage);
            _xmlDocApp = LoadDocument(xmlPath);

            if (!CalculateSign(product, true))
                throw new InvalidSignException(InvalidSignMessage);
        }

        /// <summary>
        /// Creates the user file from the app file when it is missing, then reloads it from disk,
        /// replacing the document UserResourcesValidate just assigned.
        /// </summary>
        private static void LoadUserXml(string product)
        {
            string xmlPath = GetUserResourceFilePath(product);

            if (!File.Exists(xmlPath))
                UserResourcesValidate(product, true);
            _xmlDocUser = LoadDocument(xmlPath);
        }

        /// <summary>
        /// Когда работаем с XML, производим соответствующие подготовки. В частности - загружаем XML совпадающий с Product если до этого он был перезаписан.
        /// </summary>
        /// <param name="product">Продукт.</param>
        public static void LoadXmlDocuments(string product)
        {
            // The app document comes first: if its signature check throws, the user document is
            // not swapped.
            LoadAppXml(product);
            LoadUserXml(product);
        }

        /// <summary>
        /// Returns null for an empty path; otherwise a new document loaded from the file, with load
        /// errors propagating.
        /// </summary>
        private static XmlDocumentEx LoadDocument(string xmlPath)
        {
            if (string.IsNullOrEmpty(xmlPath))
                return null;

            var xmlDoc = new XmlDocumentEx();
            xmlDoc.Load(xmlPath);
            return xmlDoc;
        }

        /// <summary>
        /// Проверяет и, если нужно, создает или обновляет пользовательскую копию xml вместе со всеми необходимыми директориями.
        /// </summary>
        /// <param name="product">Продукт.</param>
        /// <param name="reset">Как вызывается.</param>
        /// <returns>True - выполнена без ошибок</returns>
        private static bool UserResourcesValidate(string product, bool reset)
        {
            // With reset false it only reports whether the user file exists. Every call in this
            // class passes true, so the user file is rebuilt from the app file each time.
            if (File.Exists(GetUserResourceFilePath(product)) && !reset)
            {
                return true;
            }
            if (!reset)
                return false;

            var xmlApp = new XmlDocumentEx();
            string appResPath = GetAppResourceFilePath(product);
            if (!File.Exists(appResPath))
            {
                throw
                    new FileNotFoundException(
                        string.Format("UserResourceValidate failed. App resource file {0} not found.", appResPath));
            }
            xmlApp.Load(appResPath);
            // The user document is the app file cut down to its root holding a copy of
            // Signed/User; a missing section throws InvalidSignException.
            string path = "/" + product + "/Signed/User";
            XmlNode currentNode = xmlApp.SelectSingleNode(path);
            if (currentNode == null)
                throw new InvalidSignException(InvalidSignMessage);
            // The clone is taken before the root is emptied, so it survives the clearing below.
            XmlNode newNodeFromTheAppFile = currentNode.Clone();
            // Without a leading slash the path is relative to the document node and still selects
            // the root element; clearing it drops Signed and Signature, leaving
            // <P><User>…</User></P>.
            xmlApp.SelectSingleNode(product).InnerXml = "";
            // save a clone of the product node
            xmlApp.SelectSingleNode(product).AppendChild(newNodeFromTheAppFile);

            string path2 = Path.Combine(_userResourceRoot, product);
            if (!Directory.Exists(path2))
            {
                Directory.CreateDirectory(path2);
            }

            string destPath = GetUserResourceFilePath(product);
            // Checked before saving, so it can decide whether permissions need granting on a new
            // file.
            var firstTime = !File.Exists(destPath);

            var destDriveInfo = new DriveInfo(Path.GetPathRoot(destPath));
            var appFileInfo = new FileInfo(appResPath);
            // Saves only when free space on the target drive exceeds the app file's size.
            // Otherwise nothing is written, but _xmlDocUser still gets the in-memory copy and true
            // is returned.
            if (destDriveInfo.AvailableFreeSpace > appFileInfo.Length)
            {
                xmlApp.Save(destPath);
            }

            // Modify rights for Everyone are added only when the file is created, so other
            // accounts on the machine can update this shared file; failures are ignored.
            if (firstTime)
            {
                try
                {
                    SetEveryoneAccess(destPath);
                }
                catch
                {
                }
            }

            _xmlDocUser = xmlApp;
            return true;
        }

        /// <summary>
        /// Adds an allow Modify rule for Everyone to the file's ACL and ignores any error, such as
        /// missing rights to change the ACL.
        /// </summary>
        private static void SetEveryoneAccess(string path)
        {
            try
            {
                var fs = File.GetAccessControl(path);
                fs.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(path, fs);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Full path &lt;ProductPath(product)&gt;\&lt;product&gt;.xml.
        /// </summary>
        private static string GetAppResourceFilePath(string product)
        {
            string appPath = ProductPath(product);
            return Path.Combine(appPath, product + ResourceFileExtension);
        }

        /// <summary>
        /// Builds &lt;root&gt;\&lt;product&gt;\&lt;product&gt;.xml; an empty override falls back to
        /// _userResourceRoot.
        /// </summary>
        private static string GetUserResourceFilePath(string product, string userResourcePath = "")
        {
            if (string.IsNullOrEmpty(userResourcePath))
                userResourcePath = _userResourceRoot;
            return userResourcePath + Path.DirectorySeparatorChar + product + Path.DirectorySeparatorChar + product + ResourceFileExtension;
        }

        /// <summary>
        /// Looks first in the executing assembly's directory, then in each immediate subdirectory
        /// of the installation root, for a folder holding both product.exe and product.xml. If none
        /// matches, it returns &lt;root&gt;\&lt;product&gt; without checking that it exists.
        /// </summary>
        public static string ProductPath(string product)
        {
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (DetectProductByExe(currentDir, product))
                return currentDir;

            var installationDir = new DirectoryInfo(_installationRoot);
            foreach (var dir in installationDir.GetDirectories())
            {
                if (DetectProductByExe(dir.FullName, product))
                    return dir.FullName;
            }
            return _installationRoot + Path.DirectorySeparatorChar + product;
        }

        private static bool DetectProductByExe(string directory, string product)
        {
            string exeName = product + ".exe";
            // xmlPath is already absolute because directory is, and Path.Combine returns a rooted
            // second argument unchanged, so this checks directory\product.xml.
            string xmlPath = directory + Path.DirectorySeparatorChar + product + ResourceFileExtension;
            if (File.Exists(Path.Combine(directory, exeName)) && File.Exists(Path.Combine(directory, xmlPath)))
                return true;
            return false;
        }

        /// <summary>
        /// Записывает значение элемента.
        /// </summary>
        /// <returns>Возвращает записанное значение или строку с исключением, если оно возникло.</returns>
        public static string ResourceSet(string product, string resource, string value)
        {
            try
            {
                // A null value is stored as an empty element.
                if (value == null)
                    value = string.Empty;
                Log(LogType.Info, $"Trying to set resource: [{resource}] for [{product}] to [{value}]");

                if (!File.Exists(GetUserResourceFilePath(product)))
                    UserResourcesValidate(product, true);

                var xmlDoc = new XmlDocumentEx();
                string userResourcePath = GetUserResourceFilePath(product);
                // The file can still be missing after the rebuild when the free-space check
                // skipped saving; that case is returned as a message, not thrown.
                if (!File.Exists(userResourcePath))
                {
                    Log(LogType.Warning,
                        $"ResourceSet failed. File does not exist: [{userResourcePath}]; Product=[{Product}]");
                    return "File does not exist: " + userResourcePath;
                }
                xmlDoc.Load(userResourcePath);
                Log(LogType.Info, $"File [{userResourcePath}] loaded");

                //проверяем существует ли элемент User
                string path = "/" + product + "/User";
                // если нет элемента то создаем его и вставляем
                GetNodeByPath(xmlDoc, path, true);

                // resource is relative to User, so "Settings/Theme" yields /P/User/Settings/Theme,
                // with intermediate elements created; setting InnerText stores the value as
                // escaped text.
                path = "/" + product + "/User" + "/" + resource;
                GetNodeByPath(xmlDoc, path, true).InnerText = value;
                Log(LogType.Info, $"Set inner node XML to [{value}]");

                string destPath = GetUserResourceFilePath(product);
                var firstTime = !File.Exists(destPath);

                var destDriveInfo = new DriveInfo(Path.GetPathRoot(destPath));
                var destFileInfo = new FileInfo(destPath);
                // Compares free space with the current file size, not with the size after the
                // edit.
                if (destDriveInfo.AvailableFreeSpace > destFileInfo.Length)
                {
                    xmlDoc.Save(destPath);
                }
                else
                {
                    Log(LogType.Warning, $"ResourceSet failed. Not enough disk space for [{destPath}]");
                    return "Not enough disk space: " + destPath;
                }
                if (firstTime)
                {
                    SetEveryoneAccess(destPath);
                }

                // Replaces the shared document with the freshly loaded and edited one, so later
                // reads see the new value without another load.
                _xmlDocUser = xmlDoc;
                Log(LogType.Info, $"Saved XML in [{GetUserResourceFilePath(product)}]");
                // Success and failure both return strings: the value written, or a message; an
                // exception's Message is returned after it is logged.
                return value;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, $"Exception: {ex.Message}; {ex.StackTrace}");
                return ex.Message;
            }
        }

        private static void Log(LogType logType, string message)
        {
            // Prefixes every message so this class's entries can be found in the shared log.
            Logger.Log(logType, $"[XmlManager]{message}");
        }

        /// <summary>
        /// Returns the value of the root element's second attribute by position, or an empty string
        /// when fewer than two attributes exist, the document is not loaded, or reading fails.
        /// </summary>
        public static string ReadBuildVersion()
        {
            var xmlDoc = _xmlDocApp;
            try
            {
                if (xmlDoc != null && xmlDoc.DocumentElement != null &&
                    xmlDoc.DocumentElement.Attributes.Count > 1)
                {
                    return xmlDoc.DocumentElement.Attributes[1].Value;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        #region CommonMethods

        /// <summary>
        /// Транслирует строку путь в XmlNode
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="path">Путь</param>
        /// <param name="createIfNotExist">Создавать node в случае если он не существует</param>
        /// <returns></returns>
        private static XmlNode GetNodeByPath(XmlDocument doc, string path, bool createIfNotExist)
        {
            // Walks an absolute path one prefix at a time. For "/P/User/A" it selects "/P",
            // "/P/User" and then "/P/User/A". A missing prefix is either created under the last
            // found node or makes the method return null.
            XmlNode currentNode = null;
            int startIndex = 1;
            do
            {
                int previous = startIndex - 1;
                // The search starts one past the previous slash, so each step finds the end of the
                // next segment; -1 means the last segment runs to the end.
                startIndex = path.IndexOf("/", startIndex);
                if (startIndex == -1)
                    startIndex = path.Length;
                if (startIndex != -1)
                {
                    string newPath = path.Substring(0, startIndex);
                    if (newPath.Length > 0)
                    {
                        XmlNode nextNode = doc.SelectSingleNode(newPath);
                        if (nextNode == null)
                        {
                            if (createIfNotExist)
                            {
                                // Takes the text between the previous slash and this one and
                                // removes the slash: in the last step of "/P/User/A", Substring(7,
                                // 2) is "/A", giving "A".
                                string name = newPath.Substring(previous, startIndex - previous);
                                name = name.Replace("/", "");
                                nextNode = doc.CreateNode(XmlNodeType.Element, name, "");
                                nextNode.InnerText = "";
                                currentNode.AppendChild(nextNode);
                                // Selects again by the full prefix so the next step continues from
                                // the node just attached.
                                currentNode = doc.SelectSingleNode(newPath);
                            }
                            else
                                return null;
                        }
                        else
                        {
                            currentNode = nextNode;
                        }
                    }
                    // Skips the slash just found; for "/P/User/A" the index ends at 10, past the
                    // length 9, which ends the loop.
                    startIndex++;
                }
            } while (startIndex < path.Length);
            return currentNode;
        }

        /// <summary>
        /// path is evaluated relative to /Product/Signed of the current app document; returns null
        /// when that base is missing.
        /// </summary>
        public static XmlNode GetAppNode(string path)
        {
            string sxPath = "/" + Product + "/Signed";
            XmlNode tempXmlNode = _xmlDocApp.SelectSingleNode(sxPath.TrimEnd('\0'));
            if (tempXmlNode == null)
                return null;

            return tempXmlNode.SelectSingleNode(path);
        }

        public static XmlNode GetUserNode(string path)
        {
            // Without a leading slash this is relative to the document node, so it selects the
            // same User element as /Product/User; path is relative to it.
            string sxPath = "" + Product + "/User";
            XmlNode tempXmlNode = _xmlDocUser.SelectSingleNode(sxPath.TrimEnd('\0'));
            if (tempXmlNode == null)
                return null;

            return tempXmlNode.SelectSingleNode(path);
        }

        /// <summary>
        /// Each child of Signed/Localization is one language whose element name is the
        /// abbreviation; desc and name attributes fall back to that abbreviation. Returns null, not
        /// an empty list, when there is no Localization element.
        /// </summary>
        public static List<ProductManager.Language> GetLocalizationLanguages()
        {
            string sxPath = "/" + Product + "/Signed/Localization";
            var el = _xmlDocApp.SelectSingleNode(sxPath);
            if (el == null)
                return null;
            var ret = new List<ProductManager.Language>();
            foreach (XmlNode node in el.ChildNodes)
            {
                var lang = new ProductManager.Language {Abbreviation = node.Name};
                lang.Desc = node.Attributes["desc"] != null ? node.Attributes["desc"].Value : lang.Abbreviation;
                lang.Name = node.Attributes["name"] != null ? node.Attributes["name"].Value : lang.Abbreviation;
                ret.Add(lang);
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Returns null rather than an empty list when User or RecentFiles is missing or
        /// RecentFiles has no children. Entries keep document order, which AddRecentFile keeps
        /// newest first.
        /// </summary>
        public static List<RecentFile> GetRecentFileList()
        {
            string xPath = $"{Product}/User";
            if (_xmlDocUser.SelectSingleNode(xPath) == null)
                return null;

            string sxPath = $"{Product}/User/RecentFiles";
            XmlNode recentFilesNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (recentFilesNode == null ||
                recentFilesNode.ChildNodes.Count == 0)
                return null;

            var rv = new List<RecentFile>();
            for (int i = 0; i < recentFilesNode.ChildNodes.Count; i++)
            {
                XmlNode recentFileNode = recentFilesNode.ChildNodes[i];
                RecentFile rf = new RecentFile {FileName = recentFileNode.InnerText};
                // Only the first attribute is checked, and only when it is named LogPath and is
                // not empty.
                if (recentFileNode.Attributes != null && recentFileNode.Attributes.Count > 0 &&
                    recentFileNode.Attributes[0].Name == LogFilesPathTag && !string.IsNullOrEmpty(recentFileNode.Attributes[0].Value))
                {
                    rf.LogFilesPath = recentFileNode.Attributes[0].Value;
                }
                rv.Add(rf);
            }
            return rv;
        }

        /// <summary>
        /// Keeps connections newest first. It removes entries whose first attribute matches
        /// menuItemText case-insensitively, trims the list to maxSavedConnections - 1, inserts the
        /// new entry at the top and saves. Errors are logged, not thrown.
        /// </summary>
        public static void SaveConnection(string menuItemText, string host, int maxSavedConnections, InjectionTypes injectionType, string userName = "", string password = "", string mailboxOwnerAddress = "", string encryptedPassword = "", bool useImpersonation = false)
        {
            try
            {
                string sxPath = $"{Product}/User";
                var userNode = _xmlDocUser.SelectSingleNode(sxPath);
                if (userNode == null) return;

                string xPath = $"{Product}/User/{ConnectionsTag}";
                var connectionsNode = _xmlDocUser.SelectSingleNode(xPath);
                if (connectionsNode == null)
                {
                    connectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, ConnectionsTag, "");
                    userNode.AppendChild(connectionsNode);
                }

                for (int i = 0; i < connectionsNode.ChildNodes.Count; i++)
                {
                    var currentNode = connectionsNode.ChildNodes[i];
                    if (currentNode.Attributes != null && currentNode.Attributes.Count > 0 &&
                        currentNode.Attributes[0].Value.ToLower() == menuItemText.ToLower())
                    {
                        connectionsNode.RemoveChild(currentNode);
                        // Steps the index back because removal shifts the following siblings down
                        // by one.
                        i--;
                    }
                }
                // Removes from the end until maxSavedConnections - 1 remain: with 7 entries and a
                // maximum of 5 it removes indexes 6, 5 and 4, so the new entry brings the count
                // back to 5.
                for (int i = connectionsNode.ChildNodes.Count; i > maxSavedConnections - 1; i--)
                {
                    connectionsNode.RemoveChild(connectionsNode.ChildNodes[i - 1]);
                }
                var tag = string.Empty;
                // An unsupported injection type returns here after the removals above were made in
                // memory but before anything is saved.
                if (!GetConnectionTag(injectionType, ref tag))
                {
                    return;
                }
                var newNode = _xmlDocUser.CreateNode(XmlNodeType.Element, tag, "");

                var attribute = _xmlDocUser.CreateAttribute(IdTag);
                attribute.Value = menuItemText;
                newNode.Attributes.Append(attribute);

                var hostNode = _xmlDocUser.CreateNode(XmlNodeType.Element, HostTag, "");
                hostNode.InnerText = host;
                newNode.AppendChild(hostNode);

                if (!string.IsNullOrEmpty(userName))
                {
                    var userNameNode = _xmlDocUser.CreateNode(XmlNodeType.Element, UserNameTag, "");
                    userNameNode.InnerText = userName;
                    newNode.AppendChild(userNameNode);
                }

                if (!string.IsNullOrEmpty(password) || !string.IsNullOrEmpty(encryptedPassword))
                {
                    var passwordNode = _xmlDocUser.CreateNode(XmlNodeType.Element, PasswordTag, "");
                    // A ready encrypted password is stored as given; otherwise the plain password
                    // is encrypted via CommonUtils.Encrypt, and the element is left out when the
                    // result is empty.
                    var passwordText = string.IsNullOrEmpty(encryptedPassword) ? CommonUtils.Encrypt(password) : encryptedPassword;
                    if (!string.IsNullOrEmpty(passwordText))
                    {
                        passwordNode.InnerText = passwordText;
                        newNode.AppendChild(passwordNode);
                    }
                }

                if (!string.IsNullOrEmpty(mailboxOwnerAddress))
                {
                    var mailboxOwnerAddressNode = _xmlDocUser.CreateNode(XmlNodeType.Element, MailboxOwnerAddressTag, "");
                    mailboxOwnerAddressNode.InnerText = mailboxOwnerAddress;
                    newNode.AppendChild(mailboxOwnerAddressNode);
                }

                var useImpersonationNode = _xmlDocUser.CreateNode(XmlNodeType.Element, UseImpersonationTag, "");
                // bool.ToString gives "True" or "False".
                useImpersonationNode.InnerText = useImpersonation.ToString();
                newNode.AppendChild(useImpersonationNode);

                if (connectionsNode.ChildNodes.Count == 0)
                {
                    connectionsNode.AppendChild(newNode);
                }
                else
                {
                    connectionsNode.InsertBefore(newNode, connectionsNode.ChildNodes[0]);
                }
                // Always saves to the main product's user file.
                _xmlDocUser.Save(GetUserResourceFilePath(Product));
            }
            catch (Exception err)
            {
                Log(LogType.Error, "SaveESConnection Error: " + err.Message + " " + err.StackTrace);
            }
        }

        /// <summary>
        /// Removes only the first entry that has an ES or SQL tag, child elements, exactly one
        /// attribute named ID, and an ID equal to id with a case-sensitive match, unlike
        /// SaveConnection. The file is saved only when something is removed.
        /// </summary>
        public static void RemoveConnection(string id)
        {
            try
            {
                var connectionsNode = GetUserNode(ConnectionsTag);
                if (connectionsNode == null || connectionsNode.ChildNodes.Count == 0)
                    return;
                for (var i = 0; i < connectionsNode.ChildNodes.Count; i++)
                {
                    var node = connectionsNode.ChildNodes[i];
                    var type = InjectionTypes.EsWrapper;
                    if (GetConnectionType(node.Name, ref type) &&
                        node.ChildNodes.Count != 0 && node.Attributes.Count == 1 && node.Attributes[0].Name == IdTag &&
                        !string.IsNullOrEmpty(node.Attributes[0].Value) && node.Attributes[0].Value == id)
                    {
                        connectionsNode.RemoveChild(node);
                        _xmlDocUser.Save(GetUserResourceFilePath(Product));
                        return;
                    }
                }
            }
            catch (Exception err)
            {
                Log(LogType.Error, "RemoveConnection Error: " + err.Message + " " + err.StackTrace);
            }
        }

        /// <summary>
        /// Maps an element name back to its injection type; any other name returns false and leaves
        /// the ref argument unchanged.
        /// </summary>
        public static bool GetConnectionType(string tag, ref InjectionTypes injectionType)
        {
            if (tag == EsConnectionTag)
            {
                injectionType = InjectionTypes.EsWrapper;
                return true;
            }
            if (tag == SqlConnectionTag)
            {
                injectionType = InjectionTypes.SqlWrapper;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The reverse mapping used by SaveConnection; other types return false and leave tag
        /// unchanged.
        /// </summary>
        public static bool GetConnectionTag(InjectionTypes injectionType, ref string tag)
        {
            if (injectionType == InjectionTypes.EsWrapper)
            {
                tag = EsConnectionTag;
                return true;
            }
            if (injectionType == InjectionTypes.SqlWrapper)
            {
                tag = SqlConnectionTag;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the whole ColumnsSettings content with one Node per NodeTypeId, each holding
        /// Column elements, then saves. Exceptions are not caught here.
        /// </summary>
        public static void SaveListSettings(IEnumerable<NodeSettings> nodesSettings)
        {
            string sxPath = $"{Product}/User";
            var userNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (userNode == null) return;

            string xPath = $"{Product}/User/UGList";
            var ugConnectionsNode = _xmlDocUser.SelectSingleNode(xPath);
            if (ugConnectionsNode == null)
            {
                ugConnectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "UGList", "");
                userNode.AppendChild(ugConnectionsNode);
            }

            string xPath2 = $"{Product}/User/UGList/ColumnsSettings";
            var lvConnectionsNode = _xmlDocUser.SelectSingleNode(xPath2);
            if (lvConnectionsNode == null)
            {
                lvConnectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "ColumnsSettings", "");
                ugConnectionsNode.AppendChild(lvConnectionsNode);
            }

            // Clearing first means node types absent from nodesSettings lose their saved columns.
            lvConnectionsNode.InnerXml = "";
            foreach (var nodesSetting in nodesSettings)
            {
                var newNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Node", "");
                var attribute = _xmlDocUser.CreateAttribute(IdTag);
                // Numbers use the invariant culture so the stored text does not depend on the
                // user's locale.
                attribute.Value = nodesSetting.NodeTypeId.ToString(CultureInfo.InvariantCulture);
                newNode.Attributes.Append(attribute);
                foreach (var columnSetting in nodesSetting.ColumnsSettings)
                {
                    var columnNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Column", "");
                    attribute = _xmlDocUser.CreateAttribute("Text");
                    attribute.Value = columnSetting.ColumnName;
                    columnNode.Attributes.Append(attribute);
                    var displayIndexNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "DisplayIndex", "");
                    displayIndexNode.InnerText = columnSetting.DisplayIndex.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(displayIndexNode);
                    var widthNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Width", "");
                    widthNode.InnerText = columnSetting.Width.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(widthNode);
                    var visibleNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Visible", "");
                    visibleNode.InnerText = columnSetting.Visible.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(visibleNode);

                    newNode.AppendChild(columnNode);
                }
                lvConnectionsNode.AppendChild(newNode);
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        #region RecentFiles
        /// <summary>
        /// Keeps at most five paths, newest first. Earlier entries matching the path
        /// case-insensitively are removed, the list is trimmed, the new entry is inserted at the
        /// top, and the file is saved.
        /// </summary>
        public static void AddRecentFile(string filePath, string logFilesPath = "")
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            string xPath = $"{Product}/User";
            var userNode = _xmlDocUser.SelectSingleNode(xPath);
            if (userNode == null) return;

            string sxPath = $"{Product}/User/RecentFiles";
            var connectionsNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (connectionsNode == null)
            {
                connectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "RecentFiles", "");
                userNode.AppendChild(connectionsNode);
            }

            for (int i = 0; i < connectionsNode.ChildNodes.Count; i++)
            {
                var currentNode = connectionsNode.ChildNodes[i];
                if (string.Equals(currentNode.InnerText, filePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    connectionsNode.RemoveChild(currentNode);
                }
            }
            // At exactly five entries the last (index 4) is dropped, so the new entry keeps the
            // count at five.
            if (connectionsNode.ChildNodes.Count == 5)
            {
                connectionsNode.RemoveChild(connectionsNode.ChildNodes[4]);
            }
            var newNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "FilePath", "");
            newNode.InnerText = filePath;
            if (!string.IsNullOrEmpty(logFilesPath))
            {
                var attribute = _xmlDocUser.CreateAttribute(LogFilesPathTag);
                attribute.Value = logFilesPath;
                // The attribute is written only for a non-empty log path, which GetRecentFileList
                // then reads back as LogFilesPath.
                if (newNode.Attributes != null)
                {
                    newNode.Attributes.Append(attribute);
                }
            }
            if (connectionsNode.ChildNodes.Count > 0)
            {
                connectionsNode.InsertBefore(newNode, connectionsNode.ChildNodes[0]);
            }
            else
            {
                connectionsNode.AppendChild(newNode);
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        /// <summary>
        /// Removes matching paths case-insensitively and saves; a missing RecentFiles element is
        /// created empty and still saved.
        /// </summary>
        public static void RemoveRecentFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            string xPath = $"{Product}/User";
            var userNode = _xmlDocUser.SelectSingleNode(xPath);
            if (userNode == null) return;

            string sxPath = $"{Product}/User/RecentFiles";
            var connectionsNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (connectionsNode == null)
            {
                connectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "RecentFiles", "");
                userNode.AppendChild(connectionsNode);
            }

            for (int i = 0; i < connectionsNode.ChildNodes.Count; i++)
            {
                var currentNode = connectionsNode.ChildNodes[i];
                if (string.Equals(currentNode.InnerText, filePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    connectionsNode.RemoveChild(currentNode);
                }
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }
        #endregion
        #region BackUpDriveSelection, Added Directories

        /// <summary>
        /// Replaces the list with elements named Drive0, Drive1 and so on, in input order, and
        /// saves.
        /// </summary>
        public static void SaveSelectedDrives(IEnumerable<string> drives)
        {
            string xPath = $"{Product}/User";
            var userNode = _xmlDocUser.SelectSingleNode(xPath);
            if (userNode == null) return;

            string sxPath = $"{Product}/User/SelectedDrivesList";
            var selectedDrivesListNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (selectedDrivesListNode == null)
            {
                selectedDrivesListNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "SelectedDrivesList", "");
                userNode.AppendChild(selectedDrivesListNode);
            }
            else
            {
                selectedDrivesListNode.RemoveAll();
            }

            int i = 0;
            foreach (var drive in drives)
            {

                var driveNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Drive" + i.ToString(CultureInfo.InvariantCulture), "");
                i++;
                driveNode.InnerText = drive;
                selectedDrivesListNode.AppendChild(driveNode);
            }

            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        /// <summary>
        /// Reads every child in document order whatever its name; returns an empty list, not null,
        /// when nothing is stored.
        /// </summary>
        public static List<string> GetSavedDrives()
        {
            var savedDrives = new List<string>();

            var savedDrivesListNode =
                _xmlDocUser.SelectSingleNode(string.Format("{0}/User/SelectedDrivesList", Product));
            if (savedDrivesListNode == null)
                return savedDrives;
            foreach (XmlNode driveNode in savedDrivesListNode.ChildNodes)
            {
                savedDrives.Add(driveNode.InnerText);
            }
            return savedDrives;
        }

        /// <summary>
        /// Stores DirectoryInfo.FullName, which resolves a relative path against the current
        /// directory; duplicates are not checked, and the file is saved each time.
        /// </summary>
        public static void SaveAddedDirectory(string path)
        {
            string xPath = $"{Product}/User";
            var userNode = _xmlDocUser.SelectSingleNode(xPath);
            if (userNode == null) return;

            string sxPath = $"{Product}/User/AddedDirectories";
            var savedDirectoriesNode = _xmlDocUser.SelectSingleNode(sxPath);
            if (savedDirectoriesNode == null)
            {
                savedDirectoriesNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "AddedDirectories", "");
                userNode.AppendChild(savedDirectoriesNode);
            }

            var folder = new DirectoryInfo(path);
            var folderNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Folder", "");
            folderNode.InnerText = folder.FullName;
            savedDirectoriesNode.AppendChild(folderNode);
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        /// <summary>
        /// Returns an empty list when User or AddedDirectories is missing; entries keep the order
        /// they were added.
        /// </summary>
        public static List<string> GetSavedDirectories()
        {
            var savedDirectories = new List<string>();
            string xPath = $"{Product}/User";
            if (_xmlDocUser.SelectSingleNode(xPath) == null)
                return savedDirectories;
            var savedDirectoriesNode = _xmlDocUser.SelectSingleNode(string.Format("{0}/User/AddedDirectories", Product));
            if (savedDirectoriesNode == null)
                return savedDirectories;
            foreach (XmlNode folderNode in savedDirectoriesNode.ChildNodes)
            {
                savedDirectories.Add(folderNode.InnerText);
            }
            return savedDirectories;
        }

        /// <summary>
        /// Removes every stored entry whose full path matches path case-insensitively and then
        /// saves; the decrement after removal keeps adjacent matches from being skipped. Errors are
        /// logged.
        /// </summary>
        public static void RemoveSavedDir(string path)
        {
            try
            {
                var dr = new DirectoryInfo(path);
                var savedDirectoriesNode = _xmlDocUser.SelectSingleNode(string.Format("{0}/User/AddedDirectories", Product));
                if (savedDirectoriesNode == null)
                    return;
                for (var i = 0; i < savedDirectoriesNode.ChildNodes.Count; i++)
                {
                    XmlNode node = savedDirectoriesNode.ChildNodes[i];
                    if (CompareDirectoryInfo(new DirectoryInfo(node.InnerText), dr))
                    {
                        savedDirectoriesNode.RemoveChild(node);
                        i--;
                    }
                }
                _xmlDocUser.Save(GetUserResourceFilePath(Product));
            }
            catch (Exception err)
            {
                Log(LogType.Error, "LoadAddedDirectories Error: " + err.Message + " " + err.StackTrace);
            }
        }

        /// <summary>
        /// Compares normalized full paths case-insensitively; any exception while resolving either
        /// path yields false.
        /// </summary>
        private static bool CompareDirectoryInfo(DirectoryInfo di1, DirectoryInfo di2)
        {
            try
            {
                var a = Path.GetFullPath(di1.FullName);
                var b = Path.GetFullPath(di2.FullName);
                if (a.Equals(b, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        #endregion
        public static string FindXPath(XmlNode node)
        {
            var builder = new StringBuilder();
            while (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute:
                        builder.Insert(0, "/@" + node.Name);
                        node = ((XmlAttribute)node).OwnerElement;
                        break;

                    case XmlNodeType.Element:
                        builder.Insert(0, "/" + node.Name);
                        node = node.ParentNode;
                        break;

                    case XmlNodeType.Document:
                        return builder.ToString();

                    default:
                        throw new ArgumentException("Only elements and attributes are supported");
                }
            }
            throw new ArgumentException("Node was not in a document");
        }

        /// <summary>
        /// Returns the 1-based position among same-named element siblings, as XPath counts it; the
        /// root element gets 1. Among ESConnection, SQLConnection, ESConnection, the second
        /// ESConnection gets 2.
        /// </summary>
        private static int FindElementIndex(XmlElement element)
        {
            XmlNode parentNode = element.ParentNode;
            if (parentNode is XmlDocument)
            {
                return 1;
            }
            var parent = (XmlElement)parentNode;
            int index = 1;
            foreach (XmlNode candidate in parent.ChildNodes)
            {
                if (candidate is XmlElement && candidate.Name == element.Name)
                {
                    if (candidate == element)
                    {
                        return index;
                    }
                    index++;
                }
            }
            throw new ArgumentException("Couldn't find element within parent");
        }
    }
}
