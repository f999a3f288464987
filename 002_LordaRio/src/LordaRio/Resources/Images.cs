/*
 * Loads toolbar, tree and status graphics from manifest resources in resources.dll beside the
 * running assembly and exposes each as a lazily cached static property. A property's configuration
 * path yields a file name through ProductManager and a subfolder from the path itself; together
 * with the RootPath attribute of the icons node these form the resource name. GetIcon and
 * GetBitmap share the loaded assembly and substitute system icons when the file or a resource is
 * absent, setting _isFileMissing for missing resources. Initialize reads every public static
 * property once, so all resources load up front and a single warning appears if any were missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Reflection;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;


namespace LordaRio.Resources
{
    public static class Images
    {
        /// <summary>
        /// This path contains the list of icons filenames w/o path
        /// </summary>
        private const string IconsNodePath = "Options/Customization/Icons";
        /// <summary>
        /// This flag shows whether the icons file misses any icon file. It was
        /// created to show missing icon popup message only once.
        /// </summary>
        private static bool _isFileMissing;

        /// <summary>
        /// Each constant is a configuration node path; the segments after IconsNodePath become the
        /// resource subfolder, and the node itself supplies the file name through
        /// ProductManager.ReadResource.
        /// </summary>
        public static class XmlPaths
        {
            public const string AttachToMailbox = "Options/Customization/Icons/Buttons/AttachToMailbox";
            public const string CancelExportExchange = "Options/Customization/Icons/Buttons/CancelExportExchange";
            public const string CancelExportExchangeOriginal = "Options/Customization/Icons/Buttons/CancelExportExchangeOriginal";
            public const string CancelExportPst = "Options/Customization/Icons/Buttons/CancelExportPst";
            public const string CancelOpenFile = "Options/Customization/Icons/Buttons/CancelOpenFile";
            public const string CancelSearch = "Options/Customization/Icons/Buttons/CancelSearch";
            public const string Collapse = "Options/Customization/Icons/Buttons/Collapse";
            public const string FirstPage = "Options/Customization/Icons/Buttons/FirstPage";
            public const string LastPage = "Options/Customization/Icons/Buttons/LastPage";
            public const string NextPage = "Options/Customization/Icons/Buttons/NextPage";
            public const string PreviousPage = "Options/Customization/Icons/Buttons/PreviousPage";
            public const string Expand = "Options/Customization/Icons/Buttons/Expand";
            public const string ExportExchange = "Options/Customization/Icons/Buttons/ExportExchange";
            public const string ExportExchangeOriginal = "Options/Customization/Icons/Buttons/ExportExchangeOriginal";
            public const string ExportPst = "Options/Customization/Icons/Buttons/ExportPst";
            public const string List = "Options/Customization/Icons/Buttons/List";
            public const string OpenFile = "Options/Customization/Icons/Buttons/OpenFile";
            public const string Refresh = "Options/Customization/Icons/Buttons/Refresh";
            public const string Search = "Options/Customization/Icons/Buttons/Search";
            public const string SearchActivate = "Options/Customization/Icons/Buttons/SearchActivate";
            public const string SearchNormal = "Options/Customization/Icons/Buttons/SearchNormal";
            public const string SqlOn = "Options/Customization/Icons/Buttons/SqlOn";
            public const string SqlOff = "Options/Customization/Icons/Buttons/SqlOff";
            public const string BrowseTab = "Options/Customization/Icons/Common/BrowseTab";
            public const string CrossBlack = "Options/Customization/Icons/Common/CrossBlack";
            public const string CrossGrey = "Options/Customization/Icons/Common/CrossGrey";
            public const string CrossBlack8 = "Options/Customization/Icons/Common/CrossBlack8";
            public const string CrossGrey8 = "Options/Customization/Icons/Common/CrossGrey8";
            public const string CrossWhite = "Options/Customization/Icons/Common/CrossWhite";
            public const string Drive = "Options/Customization/Icons/Common/Drive";
            public const string DriveNeedAdmin = "Options/Customization/Icons/Common/DriveNeedAdmin";
            public const string LoadingCircle = "Options/Customization/Icons/Common/LoadingCircle";
            public const string ProductLogo = "Options/Customization/Icons/Common/ProductLogo";
            public const string ProcessingNode = "Options/Customization/Icons/Tree/ProcessingNode";
            public const string NdrNode = "Options/Customization/Icons/Tree/NdrNode";
            public const string ServerNode = "Options/Customization/Icons/Tree/ServerNode";
            public const string CheckBoxUnchecked = "Options/Customization/Icons/Tree/CheckBoxUnchecked";
            public const string CheckBoxChecked = "Options/Customization/Icons/Tree/CheckBoxChecked";
            public const string CheckBoxMixed = "Options/Customization/Icons/Tree/CheckBoxMixed";
            public const string StatusError = "Options/Customization/Icons/StatusError";
            public const string StatusOk = "Options/Customization/Icons/StatusOk";
            public const string StatusWarning = "Options/Customization/Icons/StatusWarning";
            public const string O365Logo = "Options/Customization/Icons/O365Logo";
            public const string Filter = "Options/Customization/Icons/Buttons/Filter";
            public const string FilterMouseUp = "Options/Customization/Icons/Buttons/FilterMouseUp";
            public const string FilterActivate = "Options/Customization/Icons/Buttons/FilterActivate";
            public const string TableSearch = "Options/Customization/Icons/Tree/TableSearch";
            public const string SuccessLock = "Options/Customization/Icons/Common/SuccessLock";
            public const string Success = "Options/Customization/Icons/Common/Success";
            public const string Error = "Options/Customization/Icons/Common/Error";
        }

        /// <summary>
        /// Returns the RootPath attribute of the icons node, or an empty string when the node or
        /// the attribute is absent, which leaves resource names without a root segment.
        /// </summary>
        private static string GetIconsRoot()
        {
            var node = XmlManager.GetAppNode(IconsNodePath);
            if (node == null)
            {
                return "";
            }

            // XPath "@RootPath" selects the attribute of that name on the node.
            var root = node.SelectSingleNode("@RootPath");
            if (root == null)
            {
                return "";
            }

            return root.Value;
        }

        /// <summary>
        /// Traced: Refresh resolves to "Buttons\&lt;name&gt;"; with RootPath "Img" that becomes
        /// "Img\Buttons\&lt;name&gt;", then the backslashes turn into dots and the namespace is
        /// prefixed, giving "LordaRio.Icons.Img.Buttons.&lt;name&gt;".
        /// </summary>
        private static string GetImageResourceName(string xmlPath)
        {
            var root = GetIconsRoot();
            var path = GetFilePathFromXmlPath(xmlPath);
            path = Path.Combine(root, path);
            // Manifest resource names use dots where the folders were, so the separator is swapped
            // for a dot.
            path = path.Replace(Path.DirectorySeparatorChar, '.');
            path = string.Format("{0}.{1}", IconsNamespace, path);
            return path;
        }

        /// <summary>
        /// Path of resources.dll in the folder of the running assembly.
        /// </summary>
        private static readonly string IconsAssemblyName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "resources.dll");
        /// <summary>
        /// Prefix every manifest resource name in resources.dll must start with.
        /// </summary>
        private const string IconsNamespace = "LordaRio.Icons";
        /// <summary>
        /// Loaded on first use by GetBitmap or GetIcon and then shared; it stays null while the
        /// file is absent, so each later call checks the disk again.
        /// </summary>
        private static Assembly _iconsAssembly;

        /// <summary>
        /// Returns null only for an empty path; every other failure gives a substitute bitmap,
        /// which the caching properties keep for the rest of the run.
        /// </summary>
        private static Bitmap GetBitmap(string xmlPath)
        {
            Logger.WriteInfo(string.Format("GetBitmap start. xmlPath={0}", xmlPath));
            if (string.IsNullOrEmpty(xmlPath))
            {
                return null;
            }

            Logger.WriteInfo("Trying to check DesignMode...");
            // In the designer a placeholder is returned so the resource assembly is never loaded
            // there.
            if (CommonUtils.IsDesignMode)
            {
                return SystemIcons.Warning.ToBitmap();
            }

            LogType logType = LogType.Info;
            Logger.Log(logType, string.Format("Resources.GetImage({0})", xmlPath));
            Bitmap result = null;
            // Built before the assembly check, so the name is logged even when the assembly turns
            // out to be absent.
            string resourceName = GetImageResourceName(xmlPath);
            Logger.Log(logType, string.Format("resourceName={0}", resourceName));
            if (_iconsAssembly == null)
            {
                if (File.Exists(IconsAssemblyName))
                {
                    _iconsAssembly = Assembly.LoadFrom(IconsAssemblyName);
                }
                else
                {
                    // A missing resources.dll returns the error bitmap without setting
                    // _isFileMissing, so Initialize shows no warning for this case.
                    return SystemIcons.Error.ToBitmap();
                }
            }
            // The stream stays open: a bitmap needs its stream for its whole lifetime.
            var stream = _iconsAssembly.GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                Logger.Log(logType, string.Format("Image stream got. Position={0}; Length={1}", stream.Position, stream.Length));
                // The bitmap reads its pixels from this stream, which is why it is not wrapped in
                // a using block.
                result = new Bitmap(stream);
                Logger.WriteInfo("Bitmap created");
            }
            else
            {
                Logger.Log(LogType.Warning, string.Format("Failed to load icon {0}. Resource not found.", resourceName));
                // Marks the miss so Initialize can show its warning once after all properties are
                // read.
                _isFileMissing = true;
                result = SystemIcons.Error.ToBitmap();
            }
            Logger.WriteInfo("Returning from GetBitmap");
            return result;
        }

        /// <summary>
        /// Images are always bitmaps from GetBitmap; the same object is returned, typed as Image.
        /// </summary>
        private static Image GetImage(string xmlPath)
        {
            return GetBitmap(xmlPath);
        }

        /// <summary>
        /// A size of -1 in either dimension means no preferred size; otherwise the icon image
        /// matching the requested size is asked for. Unlike GetBitmap, the stream is disposed once
        /// the Icon is built.
        /// </summary>
        private static Icon GetIcon(string xmlPath, Size size)
        {
            if (string.IsNullOrEmpty(xmlPath))
            {
                return null;
            }

            if (CommonUtils.IsDesignMode)
            {
                return SystemIcons.Warning;
            }

            Icon result = null;
            var resourceName = GetImageResourceName(xmlPath);
            if (_iconsAssembly == null)
            {
                if (File.Exists(IconsAssemblyName))
                {
                    _iconsAssembly = Assembly.LoadFrom(IconsAssemblyName);
                }
                else
                {
                    // Same rule as GetBitmap: an absent resources.dll does not set _isFileMissing.
                    return SystemIcons.Error;
                }
            }
            using (var stream = _iconsAssembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    // e.g. the checkbox properties pass 16x16, while GetIcon(xmlPath) passes -1 x
                    // -1 and takes the default image.
                    result = size.Width == -1 || size.Height == -1
                        ? new Icon(stream)
                        : new Icon(stream, size);
                }
                else
                {
                    Logger.Log(LogType.Warning, string.Format("Failed to load icon {0}. Resource not found.", resourceName));
                    _isFileMissing = true;
                    result = SystemIcons.Error;
                }
            }
            return result;
        }

        /// <summary>
        /// Overload used by every icon property except the checkboxes.
        /// </summary>
        private static Icon GetIcon(string xmlPath)
        {
            return GetIcon(xmlPath, new Size(-1, -1));
        }

        #region Icons
        /// <summary>
        /// Returns the configured file name prefixed with the subfolder taken from the path, or an
        /// empty string when ReadResource fails. Trace for ".../Icons/Buttons/Refresh": dropping
        /// the last segment gives ".../Icons/Buttons", removing IconsNodePath leaves "/Buttons",
        /// trimming gives "Buttons", and the name is joined below it. A path directly under
        /// IconsNodePath, such as StatusOk, has no subfolder and yields the bare name.
        /// </summary>
        private static string GetFilePathFromXmlPath(string xmlPath)
        {
            string name;
            if (!ProductManager.ReadResource(xmlPath, out name))
            {
                return string.Empty;
            }
            return Path.Combine(xmlPath.Remove(xmlPath.LastIndexOf('/')).Replace(IconsNodePath, "").TrimStart('/').Replace('/', '\\'), name);
        }

        public static void Initialize()
        {
            Logger.Log(LogType.Info, "Initializing resources...");
            // Only public static properties are read; GetProductIcon and the XmlPaths constants
            // are not touched.
            var properties = typeof(Images).GetProperties(BindingFlags.Static | BindingFlags.Public);
            Logger.Log(LogType.Info, "Retrieved property list");
            foreach (var property in properties)
            {
                Logger.Log(LogType.Info, "Retrieving " + property.Name);
                // Each getter loads and caches its resource, and a missing resource sets
                // _isFileMissing.
                property.GetValue(null, null);
            }
            // The warning dialog appears at most once per Initialize call, after every property
            // has been tried.
            if (!_isFileMissing)
            {
                return;
            }
            ProductManager.ShowOkForm(Dialogs.IconMissingMessage, Common.WarningDialogTitle, null,
                      SystemIcons.Warning, ProductManager.SupportUrl);
        }

        /// <summary>
        /// Loads the icon of the given product in the requested size
        /// </summary>
        public static Icon GetProductIcon(string product, Size size)
        {
            // An empty product name gives null; the icon is read from "<product
            // folder>\<product>.ico", e.g. product "Abc" in folder "dir" becomes "dir\Abc.ico".
            // Nothing is cached, so each call reads the file again.
            if (string.IsNullOrEmpty(product))
            {
                return null;
            }
            var iconPathT = ProductManager.ProductPath(product);

            // Adds the separator only when ProductPath lacks a trailing one, so the file name
            // never fuses with the folder name.
            if (!iconPathT.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                iconPathT += Path.DirectorySeparatorChar;
            }
            iconPathT = iconPathT + product + ".ico";
            Logger.Log(LogType.Info, string.Format("LoadIcon path={0}", iconPathT));
            Icon iconIndictator = null;
            try
            {
                using (var fs = new FileStream(iconPathT, FileMode.Open, FileAccess.Read))
                {
                    Logger.Log(LogType.Info, string.Format("FileStream opened"));

                    // The icon is built while the file stream is open; the using block closes the
                    // file afterwards.
                    iconIndictator = new Icon(fs, size);
                    Logger.Log(LogType.Info, string.Format("Icon created"));
                }
            }
            catch (Exception e)
            {
                // Any open or decode failure is logged and the method returns null instead of
                // throwing.
                Logger.Log(LogType.Error, "Load Icon Failed with message: " + e.Message);
            }

            return iconIndictator;
        }

        /// <summary>
        /// Lazy pattern: the first read loads the icon and every later read returns the same cached
        /// object. Since GetIcon replaces failures with a system icon rather than null, a failed
        /// load is cached too and not retried.
        /// </summary>
        public static Icon AttachToMailbox
    {
        get
        {
            if (_attachToMailbox == null)
                _attachToMailbox = GetIcon(XmlPaths.AttachToMailbox);
            return _attachToMailbox;
        }
    }

        private static Icon _attachToMailbox;

        public static Icon CancelExportExchange
    {
        get
        {
            if (_cancelExportExchange == null)
                _cancelExportExchange = GetIcon(XmlPaths.CancelExportExchange);
            return _cancelExportExchange;
        }
    }

        private static Icon _cancelExportExchange;

        public static Icon CancelExportExchangeOriginal
    {
        get
        {
            if (_cancelExportExchangeOriginal == null)
                _cancelExportExchangeOriginal = GetIcon(XmlPaths.CancelExportExchangeOriginal);
            return _cancelExportExchangeOriginal;
        }
    }

        private static Icon _cancelExportExchangeOriginal;

        public static Icon CancelExportPst
    {
        get
        {
            if (_cancelExportPst == null)
                _cancelExportPst = GetIcon(XmlPaths.CancelExportPst);
            return _cancelExportPst;
        }
    }

        private static Icon _cancelExportPst;

        public static Icon CancelOpenFile
    {
        get
        {
            if (_cancelOpenFile == null)
                _cancelOpenFile = GetIcon(XmlPaths.CancelOpenFile);
            return _cancelOpenFile;
        }
    }

        private static Icon _cancelOpenFile;

        public static Icon CancelSearch
    {
        get
        {
            if (_cancelSearch == null)
                _cancelSearch = GetIcon(XmlPaths.CancelSearch);
            return _cancelSearch;
        }
    }

        private static Icon _cancelSearch;

        /// <summary>
        /// First of the Image properties: loaded through GetImage, so the bitmap keeps its resource
        /// stream open for as long as it lives.
        /// </summary>
        public static Image Collapse
    {
        get
        {
            if (_collapse == null)
                _collapse = GetImage(XmlPaths.Collapse);
            return _collapse;
        }
    }

        private static Image _collapse;

        public static Image FirstPage
    {
        get
        {
            if (_firstPage == null)
                _firstPage = GetImage(XmlPaths.FirstPage);
            return _firstPage;
        }
    }

        private static Image _firstPage;

        public static Image LastPage
    {
        get
        {
            if (_lastPage == null)
                _lastPage = GetImage(XmlPaths.LastPage);
            return _lastPage;
        }
    }

        private static Image _lastPage;

        public static Image NextPage
    {
        get
        {
            if (_nextPage == null)
                _nextPage = GetImage(XmlPaths.NextPage);
            return _nextPage;
        }
    }

        private static Image _nextPage;

        public static Image PreviousPage
    {
        get
        {
            if (_previousPage == null)
                _previousPage = GetImage(XmlPaths.PreviousPage);
            return _previousPage;
        }
    }

        private static Image _previousPage;

        public static Image Expand
    {
        get
        {
            if (_expand == null)
                _expand = GetImage(XmlPaths.Expand);
            return _expand;
        }
    }

        private static Image _expand;

        /// <summary>
        /// Resolves under the Buttons subfolder, as the other export and cancel icons do.
        /// </summary>
        public static Icon ExportExchange
    {
        get
        {
            if (_exportExchange == null)
                _exportExchange = GetIcon(XmlPaths.ExportExchange);
            return _exportExchange;
        }
    }

        private static Icon _exportExchange;

        public static Icon ExportExchangeOriginal
    {
        get
        {
            if (_exportExchangeOriginal == null)
                _exportExchangeOriginal = GetIcon(XmlPaths.ExportExchangeOriginal);
            return _exportExchangeOriginal;
        }
    }

        private static Icon _exportExchangeOriginal;

        public static Icon ExportPst
    {
        get
        {
            if (_exportPst == null)
                _exportPst = GetIcon(XmlPaths.ExportPst);
            return _exportPst;
        }
    }

        private static Icon _exportPst;

        public static Image List
    {
        get
        {
            if (_list == null)
                _list = GetImage(XmlPaths.List);
            return _list;
        }
    }

        private static Image _list;

        public static Icon OpenFile
    {
        get
        {
            if (_openFile == null)
                _openFile = GetIcon(XmlPaths.OpenFile);
            return _openFile;
        }
    }

        private static Icon _openFile;

        public static Image Refresh
    {
        get
        {
            if (_refresh == null)
                _refresh = GetImage(XmlPaths.Refresh);
            return _refresh;
        }
    }

        private static Image _refresh;

        public static Icon Search
    {
        get
        {
            if (_search == null)
                _search = GetIcon(XmlPaths.Search);
            return _search;
        }
    }

        private static Icon _search;

        /// <summary>
        /// Reads the same Search resource as the Search property, but as an Image and in its own
        /// cache field, so the two hold separate objects.
        /// </summary>
        public static Image SearchMouseEnter
    {
        get
        {
            if (_searchMouseEnter == null)
                _searchMouseEnter = GetImage(XmlPaths.Search);
            return _searchMouseEnter;
        }
    }

        private static Image _searchMouseEnter;

        public static Image SearchNormal
    {
        get
        {
            if (_searchNormal == null)
                _searchNormal = GetImage(XmlPaths.SearchNormal);
            return _searchNormal;
        }
    }

        private static Image _searchNormal;

        public static Image SearchActivate
    {
        get
        {
            if (_searchActivate == null)
                _searchActivate = GetImage(XmlPaths.SearchActivate);
            return _searchActivate;
        }
    }

        private static Image _searchActivate;

        public static Icon SqlOn
    {
        get
        {
            if (_sqlOn == null)
                _sqlOn = GetIcon(XmlPaths.SqlOn);
            return _sqlOn;
        }
    }

        private static Icon _sqlOn;

        public static Icon SqlOff
    {
        get
        {
            if (_sqlOff == null)
                _sqlOff = GetIcon(XmlPaths.SqlOff);
            return _sqlOff;
        }
    }

        private static Icon _sqlOff;

        /// <summary>
        /// Resolves under the Common subfolder, like the cross and drive icons that follow.
        /// </summary>
        public static Image BrowseTab
    {
        get
        {
            if (_browseTab == null)
                _browseTab = GetImage(XmlPaths.BrowseTab);
            return _browseTab;
        }
    }

        private static Image _browseTab;

        public static Icon CrossBlack
    {
        get
        {
            if (_crossBlack == null)
                _crossBlack = GetIcon(XmlPaths.CrossBlack);
            return _crossBlack;
        }
    }

        private static Icon _crossBlack;

        /// <summary>
        /// A separate configuration node from CrossBlack, so it can name a different file.
        /// </summary>
        public static Icon CrossBlack8
    {
        get
        {
            if (_crossBlack8 == null)
                _crossBlack8 = GetIcon(XmlPaths.CrossBlack8);
            return _crossBlack8;
        }
    }

        private static Icon _crossBlack8;

        public static Icon CrossGrey8
    {
        get
        {
            if (_crossGrey8 == null)
                _crossGrey8 = GetIcon(XmlPaths.CrossGrey8);
            return _crossGrey8;
        }
    }

        private static Icon _crossGrey8;

        public static Icon CrossGrey
    {
        get
        {
            if (_crossGrey == null)
                _crossGrey = GetIcon(XmlPaths.CrossGrey);
            return _crossGrey;
        }
    }

        private static Icon _crossGrey;

        public static Icon CrossWhite
    {
        get
        {
            if (_crossWhite == null)
                _crossWhite = GetIcon(XmlPaths.CrossWhite);
            return _crossWhite;
        }
    }

        private static Icon _crossWhite;

        public static Icon Drive
    {
        get
        {
            if (_drive == null)
                _drive = GetIcon(XmlPaths.Drive);
            return _drive;
        }
    }

        private static Icon _drive;

        public static Icon DriveNeedAdmin
    {
        get
        {
            if (_driveNeedAdmin == null)
                _driveNeedAdmin = GetIcon(XmlPaths.DriveNeedAdmin);
            return _driveNeedAdmin;
        }
    }

        private static Icon _driveNeedAdmin;

        /// <summary>
        /// Typed as Bitmap rather than Image, calling GetBitmap directly.
        /// </summary>
        public static Bitmap LoadingCircle
    {
        get
        {
            if (_loadingCircle == null)
                _loadingCircle = GetBitmap(XmlPaths.LoadingCircle);
            return _loadingCircle;
        }
    }

        private static Bitmap _loadingCircle;

        public static Image ProductLogo
    {
        get
        {
            if (_productLogo == null)
                _productLogo = GetImage(XmlPaths.ProductLogo);
            return _productLogo;
        }
    }

        private static Image _productLogo;

        /// <summary>
        /// Resolves under the Tree subfolder, as do the node and checkbox graphics below.
        /// </summary>
        public static Image ProcessingNode
    {
        get
        {
            if (_processingNode == null)
                _processingNode = GetImage(XmlPaths.ProcessingNode);
            return _processingNode;
        }
    }

        private static Image _processingNode;

        public static Icon NdrNode
    {
        get
        {
            if (_ndrNode == null)
                _ndrNode = GetIcon(XmlPaths.NdrNode);
            return _ndrNode;
        }
    }

        private static Icon _ndrNode;

        public static Icon ServerNode
    {
        get
        {
            if (_serverNode == null)
                _serverNode = GetIcon(XmlPaths.ServerNode);
            return _serverNode;
        }
    }

        private static Icon _serverNode;

        /// <summary>
        /// Shared requested size for the three checkbox icons; other icons take their default size.
        /// </summary>
        private static readonly Size _checkboxSize = new Size(16, 16);

        /// <summary>
        /// Asks for the 16x16 image of the checkbox icon.
        /// </summary>
        public static Icon CheckboxUnchecked
    {
        get
        {
            if (_checkboxUnchecked == null)
                _checkboxUnchecked = GetIcon(XmlPaths.CheckBoxUnchecked, _checkboxSize);
            return _checkboxUnchecked;
        }
    }

        private static Icon _checkboxUnchecked;

        public static Icon CheckboxChecked
    {
        get
        {
            if (_checkboxChecked == null)
                _checkboxChecked = GetIcon(XmlPaths.CheckBoxChecked, _checkboxSize);
            return _checkboxChecked;
        }
    }

        private static Icon _checkboxChecked;

        public static Icon CheckboxMixed
    {
        get
        {
            if (_checkboxMixed == null)
                _checkboxMixed = GetIcon(XmlPaths.CheckBoxMixed, _checkboxSize);
            return _checkboxMixed;
        }
    }

        private static Icon _checkboxMixed;

        /// <summary>
        /// StatusError, StatusOk, StatusWarning and O365Logo sit directly under IconsNodePath, so
        /// their resource names carry no subfolder.
        /// </summary>
        public static Image StatusError
    {
        get
        {
            if (_statusError == null)
                _statusError = GetImage(XmlPaths.StatusError);
            return _statusError;
        }
    }

        private static Image _statusError;

        public static Image StatusOk
    {
        get
        {
            if (_statusOk == null)
                _statusOk = GetImage(XmlPaths.StatusOk);
            return _statusOk;
        }
    }

        private static Image _statusOk;

        public static Image StatusWarning
    {
        get
        {
            if (_statusWarning == null)
                _statusWarning = GetImage(XmlPaths.StatusWarning);
            return _statusWarning;
        }
    }

        private static Image _statusWarning;

        public static Image O365Logo
    {
        get
        {
            if (_o365Logo == null)
                _o365Logo = GetImage(XmlPaths.O365Logo);
            return _o365Logo;
        }
    }

        private static Image _o365Logo;

        /// <summary>
        /// Though listed late, Filter and its two variants resolve under the Buttons subfolder.
        /// </summary>
        public static Image Filter
    {
        get
        {
            if (_filter == null)
                _filter = GetImage(XmlPaths.Filter);
            return _filter;
        }
    }

        private static Image _filter;

        public static Image FilterMouseUp
    {
        get
        {
            if (_filterMouseUp == null)
                _filterMouseUp = GetImage(XmlPaths.FilterMouseUp);
            return _filterMouseUp;
        }
    }

        private static Image _filterMouseUp;

        public static Image FilterActivate
    {
        get
        {
            if (_filterActivate == null)
                _filterActivate = GetImage(XmlPaths.FilterActivate);
            return _filterActivate;
        }
    }

        private static Image _filterActivate;

        /// <summary>
        /// Resolves under the Tree subfolder like the checkbox icons.
        /// </summary>
        public static Image TableSearch
    {
        get
        {
            if (_tableSearch == null)
                _tableSearch = GetImage(XmlPaths.TableSearch);
            return _tableSearch;
        }
    }

        private static Image _tableSearch;

        /// <summary>
        /// Resolves under the Common subfolder, as do Success and Error.
        /// </summary>
        public static Image SuccessLock
    {
        get
        {
            if (_successLock == null)
                _successLock = GetImage(XmlPaths.SuccessLock);
            return _successLock;
        }
    }

        private static Image _successLock;

        public static Image Success
    {
        get
        {
            if (_success == null)
                _success = GetImage(XmlPaths.Success);
            return _success;
        }
    }

        private static Image _success;

        /// <summary>
        /// Loads the Common/Error resource; if that resource is missing, the cached value is the
        /// system error bitmap.
        /// </summary>
        public static Image Error
    {
        get
        {
            if (_error == null)
                _error = GetImage(XmlPaths.Error);
            return _error;
        }
    }

        private static Image _error;

        #endregion
    }
}
