/*
 * Selects which engine DLL (Pelnerix, OLR or DRSQL) handles a file, lazily builds the ES and SQL
 * injectors, and offers UI helpers that mostly post commands through Notify and Request.
 * CheckAdditionalProducts fills the static PelnerixDllName, OlrDllName and DrSqlDllName fields, so
 * it must run before GetTargetProduct and InitNecessaryDlls can route files anywhere but the
 * Pelnerix fallback. InitNecessaryDlls keeps the static InitedDll, which the IsEdbOpened,
 * IsOlrOpened and IsDrsqlOpened checks read, and the preview and portion-loading rules depend on
 * those checks. The injector properties share the _esInjector and _sqlInjector fields and create
 * them on first access, so any member that touches them may create them. Demo limits, yes/no
 * prompts and the mailbox wizard are built as UserForm control lists and shown modally over
 * MainForm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.Exchange;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using injector;
using injector.eswrapper;
using injector.sharedwrapper;
using injector.sqlwrapper;
using Logger = LordaRio.ServiceClasses.Logger;
using Control = System.Windows.Forms.Control;
using ZetaLongPaths;
using WELVATOR;
using WELVATOR.UserForms;
using ItemId = AsyncClient.DataTypes.Full.IdParentId;
using belrara;

namespace LordaRio.UI
{
    public partial class UGController
    {
        /// <summary>
        /// Each check writes only its own DLL name field, to a path or to an empty string, so the
        /// three can run in any order.
        /// </summary>
        public void CheckAdditionalProducts()
        {
            CheckPelnerixProduct();
            CheckOlrProduct();
            CheckDrsqlProduct();
        }

        /// <summary>
        /// Returns true when the caller must stop. None never blocks and Red always blocks. Green
        /// and Yellow block unless ExchangeVersion equals exactly "Exchange Server 2013", so Yellow
        /// with "Exchange Server 2010" blocks.
        /// </summary>
        public bool CheckDemoLimitations()
        {
            if (DemoMode == DemoModes.None)
            {
                return false;
            }
            if (((DemoMode == DemoModes.Green || DemoMode == DemoModes.Yellow) && ExchangeVersion != "Exchange Server 2013") 
                || DemoMode == DemoModes.Red)
            {
                // The resource text is a format string whose placeholder receives
                // ProductManager.OrderUrl.
                string str = string.Format(Dialogs.DemoLimitMessageText, ProductManager.OrderUrl);
                // In command-line and console modes the message is printed and no dialog is shown, but the
                // result is still true so the caller stops.
                if (ServiceClasses.UGStartup.RunMode == MainMode.CommandLine || ServiceClasses.UGStartup.RunMode == MainMode.Console)
                {
                    Console.WriteLine(str);
                    return true;
                }

                // The dialog is described as data: a label with the message, a label with the
                // order URL, and one OK button marked as the default.
                UserForm form = new UserForm
                    {
                        Controls = new List<AsyncClient.DataTypes.Full.Control>
                                       {
                                           new AsyncClient.DataTypes.Full.Control
                                               {
                                                   Type = ControlType.CtrlTypeLabel,
                                                   Text = str
                                               },
                                           new AsyncClient.DataTypes.Full.Control
                                               {
                                                   Type = ControlType.CtrlTypeLabel,
                                                   Text = ProductManager.OrderUrl
                                               },
                                           new AsyncClient.DataTypes.Full.Control
                                               {
                                                   Type = ControlType.CtrlTypeButton,
                                                   Text = Resources.Dialogs.Ok,
                                                   DefaultButton = true
                                               }
                                       },
                    };
                Icon icon = Images.GetProductIcon(ProductManager.InternalProductHandle,
                                                  new Size(64, 64));
                var dialog = new UGHyperLinkForm(form, MainForm.Icon,
                                                 Dialogs.DemoLimitMessageCaption, true,
                                                 icon);
                // Making OK the cancel button lets Escape close the dialog the same way OK does.
                dialog.CancelButton = dialog.okButton;
                dialog.ShowDialog(MainForm);

                // The dialog's result is ignored; once shown, the limit always blocks.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a modal prompt with No and Yes buttons, with Yes as the default, over the given
        /// owner.
        /// </summary>
        public DialogResult ShowYesNoDialog(string text, string caption, Icon formIcon, Icon bodyIcon, IWin32Window owner)
        {
            var form = new UserForm
            {
                Controls = new List<AsyncClient.DataTypes.Full.Control>
                               {
                                   new AsyncClient.DataTypes.Full.Control
                                       {
                                           Type = ControlType.CtrlTypeLabel,
                                           Text = text
                                       },
                                   new AsyncClient.DataTypes.Full.Control
                                       {
                                           Type = ControlType.CtrlTypeButton,
                                           Text = Buttons.No,
                                           DefaultButton = false
                                       },
                                   new AsyncClient.DataTypes.Full.Control
                                       {
                                           Type = ControlType.CtrlTypeButton,
                                           Text = Buttons.Yes,
                                           DefaultButton = true
                                       }
                               },
            };
            var dialog = new UGYesNoForm(form, formIcon, caption, bodyIcon, false, "");
            dialog.ShowDialog(owner);
            // The form reports 2 for the "Yes" button, so any other value, including closing the
            // dialog without a choice, is treated as No.
            return dialog.ReturnValue == 2 ? DialogResult.Yes : DialogResult.No;
        }

        /// <summary>
        /// Flattens an ObjId and its parent into an IdParentId, taking Id and RootId from the
        /// parent. itemId and itemId.Parent must both be non-null, or the property reads throw.
        /// </summary>
        public static ItemId ConstructItemIdFromObjId(ObjId itemId)
        {
            return new ItemId
            {
                Id = itemId.Id,
                SubId = itemId.SubId,
                RootId = itemId.RootId,
                ParentId = itemId.Parent.Id,
                ParentRootId = itemId.Parent.RootId
            };
        }

        /// <summary>
        /// A null reply to the request means false; any other reply is unboxed as a bool.
        /// </summary>
        public bool IsFileOpenEnabled()
        {
            var result = Request(UGCommand.GetBtOpenFileState, null, "");
            return result == null ? false : (bool)result;
        }
        /// <summary>
        /// Searches depth first. The control itself wins if it has focus; otherwise the first
        /// focused descendant, in Controls order, is returned. Null input, no focused control, or
        /// an exception while walking the tree all give null, and the exception is logged.
        /// </summary>
        public static Control FocusedControl(Control control)
        {
            try
            {
                if (control == null)
                {
                    return null;
                }
                if (control.Focused)
                {
                    return control;
                }
                foreach (Control subControl in control.Controls)
                {
                    Control focused = FocusedControl(subControl);
                    if (focused != null)
                    {
                        return focused;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[UGController]FocusedControl Error: " + ex.Message + " " + ex.StackTrace);
            }

            return null;
        }
        /// <summary>
        /// True when the control or any nested child has focus, as found by FocusedControl.
        /// </summary>
        public static bool ControlIsFocused(Control control)
        {
            try
            {
                var focused = FocusedControl(control);
                if (focused != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[UGController]ControlIsFocused Error: " + ex.Message + " " + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Sends FocusTree with a pane name. If the destination is closed, the current pane gets
        /// focus. If it is open and the current pane is Destination, the active page gets focus.
        /// Otherwise StandardExportMode picks the active page, and without it Destination gets
        /// focus.
        /// </summary>
        public void SelectTreeAfterTab(ControlOwned currentControlOwned)
        {
            try
            {
                if (IsDestinationOpened)
                {
                    // The reply is unboxed to ControlOwned. A null reply throws here, the catch
                    // logs it, and focus is left unchanged.
                    var currentPage = (ControlOwned)Request(UGCommand.GetActivePageControlOwned, null, "");
                    if (currentControlOwned == ControlOwned.Destination)
                    {
                        Notify(UGCommand.FocusTree, null, currentPage.ToString());
                    }
                    else
                    {
                        Notify(UGCommand.FocusTree, null, StandardExportMode
                                            ? currentPage.ToString()
                                            : ControlOwned.Destination.ToString());
                    }
                }
                else
                {
                    Notify(UGCommand.FocusTree, null, currentControlOwned.ToString());
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UGController]SelectTreeAfterTab Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public bool GetPreventCloseSearchFlag()
        {
            // Null replies mean the flag is not set.
            var result = Request(UGCommand.GetPreventCloseSearchFlag, null, "");
            if (result == null)
            {
                return false;
            }
            return (bool)result;
        }

        /// <summary>
        /// Rules are checked in order. The global ShowPreview switch wins first, then a true
        /// per-workspace entry. Default sources preview only while DRSQL is not loaded, and any
        /// other source previews unless it is DrSqlSearch. For example, workspace 5 with a true
        /// entry previews even a DrSqlSearch list.
        /// </summary>
        public static bool ShowItemPreview(ObjectSourcesTypes objectSourceType, int workspaceId)
        {
            if (!ShowPreview)
            {
                return false;
            }
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for an
            // unknown workspace.
            if (UserControls.UGPreviewTab.ShowListPreviewBySearchId.ContainsKey(workspaceId) 
                && UserControls.UGPreviewTab.ShowListPreviewBySearchId[workspaceId])
            {
                return true;
            }
            if (objectSourceType == ObjectSourcesTypes.Default)
            {
                return !IsDrsqlOpened;
            }
            return objectSourceType != ObjectSourcesTypes.DrSqlSearch;
        }

        /// <summary>
        /// Consumes a one-shot request. When id matches the pending CopyItemPreviewToClipboard, the
        /// request is cleared before copying, so later data for the same id is not copied again.
        /// The text of the first view goes to the clipboard.
        /// </summary>
        public bool CheckForCopyToClipboard(ObjId id, DataInfo data)
        {
            bool copied = false;
            try
            {
                if (null != CopyItemPreviewToClipboard && id == CopyItemPreviewToClipboard)
                {
                    // copied is set before SetText, so the method returns true even when the
                    // clipboard call throws and is logged.
                    copied = true;
                    CopyItemPreviewToClipboard = null;
                    Clipboard.SetText(data.Views[0].StringValue);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UGController]CheckForCopyToClipboard Error: " + ex.Message + " " + ex.StackTrace);
            }
            return copied;
        }

        /// <summary>
        /// Each of these three checks compares the single InitedDll value, so at most one of them
        /// is true at a time.
        /// </summary>
        public static bool IsEdbOpened
        {
            get { return (InitedDll == ProductsNames.Pelnerix); }
        }

        public static bool IsOlrOpened
        {
            get { return (InitedDll == ProductsNames.Olr); }
        }

        public static bool IsDrsqlOpened
        {
            get { return (InitedDll == ProductsNames.DrSql); }
        }

        /// <summary>
        /// A non-empty name means CheckPelnerixProduct found a licensed DLL; an empty one disables
        /// Pelnerix routing.
        /// </summary>
        public static bool UsePelnerixDlls
        {
            get { return !string.IsNullOrEmpty(PelnerixDllName); }
        }

        public static bool UseOlrDlls
        {
            get { return !string.IsNullOrEmpty(OlrDllName); }
        }

        /// <summary>
        /// This resource flag and the "olr" license must both allow OLR before CheckOlrProduct
        /// looks for the DLL.
        /// </summary>
        public static bool UseOlrDllsXmlFlag
        {
            get
            {
                return ProductManager.CheckBooleanResource("Options/UseOlrDlls");
            }
        }

        /// <summary>
        /// Re-reads the resource on every access. It is lowercased and split on ';', with "pst;ost"
        /// as the default, so "PST;OST" becomes ["pst", "ost"]. Entries are not trimmed.
        /// </summary>
        public static List<string> OlrSupportedExtensions
        {
            get
            {
                string olrExtensionsList =
                    ProductManager.ReadResourceDefault("Options/OlrExtensionsList", "pst;ost").ToLower();
                return new List<string>(olrExtensionsList.Split(';'));
            }
        }

        public static bool UseDrSqlDlls
        {
            get { return !string.IsNullOrEmpty(DrSqlDllName); }
        }

        public static bool UseDrSqlDllsXmlFlag
        {
            get
            {
                return ProductManager.CheckBooleanResource("Options/UseDrsqlDlls");
            }
        }

        /// <summary>
        /// Same parsing as OlrSupportedExtensions, with "mdf" as the default.
        /// </summary>
        public static List<string> DrSqlSupportedExtensions
        {
            get
            {
                string drsqlExtensionsList =
                    ProductManager.ReadResourceDefault("Options/DrsqlExtensionsList", "mdf").ToLower();
                return new List<string>(drsqlExtensionsList.Split(';'));
            }
        }

        /// <summary>
        /// Counts only OLR and DRSQL; Pelnerix is not treated as an additional product.
        /// </summary>
        public bool UseAdditionalProducts
        {
            get
            {
                return UseOlrDlls || UseDrSqlDlls;
            }
        }

        /// <summary>
        /// Built fresh from two resource flags on each access, so it can be empty or hold one or
        /// both log types.
        /// </summary>
        public static List<LogsType> LogsTypesList
        {
            get
            {
                var list = new List<LogsType>();
                if (ProductManager.CheckBooleanResource("Options/SupportPelnerixLogsFiles"))
                {
                    list.Add(LogsType.Pelnerix);
                }
                if (ProductManager.CheckBooleanResource("Options/SupportSqlLogsFiles"))
                {
                    list.Add(LogsType.Sql);
                }
                return list;
            }
        }

        /// <summary>
        /// DrSqlSearch always loads in portions. Default sources do so only while DRSQL is the
        /// loaded engine, which mirrors the DRSQL rule in ShowItemPreview.
        /// </summary>
        public static bool DynamicallyLoadItemsInPortionMode(ObjectSourcesTypes type)
        {
            if (
                (IsDrsqlOpened && type == ObjectSourcesTypes.Default) ||
                type == ObjectSourcesTypes.DrSqlSearch
                )
            {
                return true;
            }
            return false;
        }

        void CheckPelnerixProduct()
        {
            // PELNERIX needs only a license, with no XML flag. Unlike the other products, no client is
            // created, so load errors only show up later.
            if (!ProductManager.IsLicensedProduct("pelnerix"))
            {
                PelnerixDllName = String.Empty;
                return;
            }

            try
            {
                // The DLL is looked up by the lowercased product name in the directory of the
                // executing assembly.
                PelnerixDllName = ProductManager.GetDllName(ProductsNames.Pelnerix.ToString().ToLower(),
                                                   Path.GetDirectoryName(
                                                       Assembly.GetExecutingAssembly().Location));
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UGController]Creating pelnerix client Error: " + ex.Message + " " + ex.StackTrace);
                PelnerixDllName = String.Empty;
            }
        }

        /// <summary>
        /// Needs both the UseOlrDlls resource flag and the "olr" license. Building a UGClient both
        /// checks that the DLL loads and reads its file extensions.
        /// </summary>
        void CheckOlrProduct()
        {
            if (!UseOlrDllsXmlFlag || !ProductManager.IsLicensedProduct("olr"))
            {
                OlrDllName = String.Empty;
                return;
            }

            try
            {
                OlrDllName = ProductManager.GetDllName(ProductsNames.Olr.ToString().ToLower(),
                                                   Path.GetDirectoryName(
                                                       Assembly.GetExecutingAssembly().Location));
                Log(LogType.Information, string.Format("[UGController]Creating olr client...dllName={0}", OlrDllName));
                UGClient client = new UGClient(this, OlrDllName);
                // Routing in GetTargetProduct and InitNecessaryDlls matches against the
                // resource-based OlrSupportedExtensions, not against this field.
                OlrExtensionsList = client.GetFileExtensions();
                Log(LogType.Information, "[UGController]Olr client created.");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UGController]Creating olr client Error: " + ex.Message + " " + ex.StackTrace);
                // Any failure empties the name, so UseOlrDlls turns false and OLR files fall back
                // to Pelnerix.
                OlrDllName = String.Empty;
            }
        }

        void CheckDrsqlProduct()
        {
            // DRSQL is gated by its own resource flag and by the license key "msr".
            if (!UseDrSqlDllsXmlFlag || !ProductManager.IsLicensedProduct("msr"))
            {
                DrSqlDllName = String.Empty;
                return;
            }

            try
            {
                DrSqlDllName = ProductManager.GetDllName(ProductsNames.DrSql.ToString().ToLower(),
                                                   Path.GetDirectoryName(
                                                       Assembly.GetExecutingAssembly().Location));
                Log(LogType.Information,
                    string.Format("[UGController]Creating drsql client...dllName={0}", DrSqlDllName));
                UGClient client = new UGClient(this, DrSqlDllName);
                DrSqlExtensionsList = client.GetFileExtensions();
                Log(LogType.Information, "[UGController]Drsql client created.");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UGController]Creating drsql client Error: " + ex.Message + " " + ex.StackTrace);
                // Emptying the name on failure makes UseDrSqlDlls false, so DRSQL files fall back
                // to Pelnerix.
                DrSqlDllName = String.Empty;
            }
        }

        public ProductsNames GetTargetProduct(string fileName)
        {
            // A null or empty file name, such as a live-server session, maps to PELNERIX.
            if (string.IsNullOrEmpty(fileName))
            {
                return ProductsNames.Pelnerix;
            }
            // The extension is taken with its dot removed and lowercased, so "Box.PST" gives
            // "pst". A name without an extension matches no list entry unless the list holds an
            // empty entry.
            string extension = ZlpPathHelper.GetExtension(fileName).TrimStart('.').ToLower();
            // OLR extensions are checked before DRSQL ones, so an extension in both lists goes to
            // OLR. Extensions that match neither, or whose engine is unavailable, fall back to
            // PELNERIX.
            if (OlrSupportedExtensions.Contains(extension) && UseOlrDlls)
            {
                return ProductsNames.Olr;
            }
            if (DrSqlSupportedExtensions.Contains(extension) && UseDrSqlDlls)
            {
                return ProductsNames.DrSql;
            }

            return ProductsNames.Pelnerix;
        }

        // return true if necessary dll was inited successfully
        public bool InitNecessaryDlls(string fileName)
        {
            // This follows the same OLR-then-DRSQL-then-PELNERIX order as GetTargetProduct. The engine
            // is reinitialized only when it changes, but the live server mode is set on every
            // call.
            string extension = ZlpPathHelper.GetExtension(fileName).TrimStart('.').ToLower();
            if (OlrSupportedExtensions.Contains(extension) && UseOlrDlls)
            {
                if (InitedDll != ProductsNames.Olr)
                {
                    // OLR passes EnablePstSearch to decide whether search is shown, while the
                    // other two engines always show it.
                    Notify(UGCommand.ChangeSearchVisibility, EnablePstSearch, "");
                    ReInitClient(ProductsNames.Olr.ToString().ToLower());
                    // InitedDll is assigned before CurrentDllChanged, so listeners that read
                    // IsOlrOpened and the other checks see the new engine.
                    InitedDll = ProductsNames.Olr;
                    Notify(UGCommand.CurrentDllChanged, null, "");
                }
                // OLR and Pelnerix both run in Exchange live-server mode; only DRSQL uses Sql.
                SetLiveServerMode(LiveServerMode.Exchange);
                return true;
            }
            if (DrSqlSupportedExtensions.Contains(extension) && UseDrSqlDlls)
            {
                if (InitedDll != ProductsNames.DrSql)
                {
                    Notify(UGCommand.ChangeSearchVisibility, true, "");
                    ReInitClient(ProductsNames.DrSql.ToString().ToLower());
                    InitedDll = ProductsNames.DrSql;
                    Notify(UGCommand.CurrentDllChanged, null, "");
                }
                SetLiveServerMode(LiveServerMode.Sql);
                return true;
            }
            if (UsePelnerixDlls)
            {
                if (InitedDll != ProductsNames.Pelnerix)
                {
                    Notify(UGCommand.ChangeSearchVisibility, true, "");
                    ReInitClient(ProductsNames.Pelnerix.ToString().ToLower());
                    InitedDll = ProductsNames.Pelnerix;
                    Notify(UGCommand.CurrentDllChanged, null, "");
                }
                SetLiveServerMode(LiveServerMode.Exchange);
                return true;
            }
            // This returns false only when no engine DLL is usable for the file, because PELNERIX was
            // not licensed or failed to load.
            return false;
        }

        /// <summary>
        /// Unlike GetTargetProduct, this keeps the dot, adds '*' and does not lowercase, so
        /// "db.EDB" is looked up as "*.EDB" with a case-sensitive match. It returns true only when
        /// the extension is in a list and that log type is enabled in LogsTypesList.
        /// </summary>
        public static bool CanHaveLogsFiles(string fileName)
        {
            string extension = ZlpPathHelper.GetExtension(fileName);
            extension = "*" + extension;
            var exchangeExtensions = new List<string>();
            exchangeExtensions.AddRange(
                ProductManager.ReadResource("App/Strings/OpenFileDialog/ExchangeExtensions").Split(';'));
            var sqlServerExtensions = new List<string>();
            sqlServerExtensions.AddRange(
                ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabasesExtensions").Split(';'));
            if (exchangeExtensions.Contains(extension) && LogsTypesList.Contains(LogsType.Pelnerix))
            {
                return true;
            }
            if (sqlServerExtensions.Contains(extension) && LogsTypesList.Contains(LogsType.Sql))
            {
                return true;
            }
            return false;
        }

        public bool IsRelatedSqlTabSelected()
        {
            // Both tab queries treat a null reply as not selected.
            var result = Request(UGCommand.IsRelatedSqlTabSelected, null, "");
            return result == null ? false : (bool)result;
        }

        public bool IsSqlQueryTabSelected()
        {
            var result = Request(UGCommand.IsSqlQueryTabSelected, null, "");
            return result == null ? false : (bool)result;
        }

        public void SelectSearchControl()
        {
            Notify(UGCommand.SelectSearchControl);
        }

        /// <summary>
        /// The field is stored before the notification, so handlers that read LiveServerMode see
        /// the new mode.
        /// </summary>
        public void SetLiveServerMode(LiveServerMode mode)
        {
            LiveServerMode = mode;
            Notify(UGCommand.SetLiveServerMode, mode);
        }

        public void DisconnectServers(List<ConnectInfo> serverList)
        {
            // A null or empty list sends nothing, so callers can pass filtered lists without
            // checking them first.
            if (serverList == null || serverList.Count == 0)
            {
                return;
            }
            Notify(UGCommand.DisconnectServers, serverList);
        }

        public void DisconnectServer(ConnectInfo serverInfo)
        {
            var servers = new List<ConnectInfo> { serverInfo };
            DisconnectServers(servers);
        }

        /// <summary>
        /// Collects the connected servers of one injection type. If none match, the empty list
        /// makes the overload send nothing.
        /// </summary>
        public void DisconnectServers(InjectionTypes type)
        {
            var servers = new List<ConnectInfo>();
            foreach (var server in _connectedServers)
            {
                if (server.InjectionType == type)
                {
                    servers.Add(server);
                }
            }
            DisconnectServers(servers);
        }

        /// <summary>
        /// Wraps the HTML in a single view, then sends the steps to the pane named by co in order:
        /// hide the list and paging, show the preview tab, and finally push the content into it.
        /// </summary>
        public void SetPreview(string previewData, string tabCaption, ControlOwned co)
        {
            var preview = new DataInfo
            {
                Views = new List<Data>
                {
                    new Data
                    {
                        Type = ViewMode.HTM,
                        StringValue = previewData,
                        Caption = tabCaption
                    }
                }
            };

            Notify(UGCommand.HideCtrl, "UGListControl", co.ToString());
            Notify(UGCommand.HidePageNavigation, null, co.ToString());
            Notify(UGCommand.ShowCtrl, "UGPreviewTab", co.ToString());

            Notify(UGCommand.ShowPreview, preview, co.ToString());
        }

        /// <summary>
        /// Read by SelectTreeAfterTab to decide whether the destination tree can take focus.
        /// </summary>
        public static bool IsDestinationOpened { get; set; }
        #region Pelnerix

        /// <summary>
        /// Created on first access from a copy of UGStartup.InitParams as an ExchangeServer
        /// injector. The current TimeZone setting is applied and the item and folder events are
        /// attached once, because later accesses return the cached instance.
        /// </summary>
        public iInjector EsInjector
        {
            get
            {
                if (_esInjector == null)
                {
                    var initparams = new List<InitParam>();
                    initparams.AddRange(UGStartup.InitParams);

                    _esInjector = InjectorFactory.CreateInjector(initparams, (int)InjectionTypes.ExchangeServer);
                    _esInjector.SetLocalTimeZone(TimeZone == TimeZones.Local);
                    _esInjector.OnGetItem += OnGotItemConnection;
                    _esInjector.OnFolderCreate += OnFolderCreateEs;
                    
                }

                return _esInjector;
            }
        }

        #endregion

        #region Sql

        /// <summary>
        /// Created on first access as a SqlServer injector, with reconnection events attached. No
        /// time zone is applied here; SetInjectorsTimeZone applies it to both injectors.
        /// </summary>
        public iInjector SqlInjector
        {
            get
            {
                if (_sqlInjector == null)
                {
                    var initparams = new List<InitParam>();
                    initparams.AddRange(UGStartup.InitParams);
                    _sqlInjector = InjectorFactory.CreateInjector(initparams, (int)InjectionTypes.SqlServer);
                    _sqlInjector.OnReconnectionAttempt += SqlInjectorOnOnReconnectionAttempt;
                    _sqlInjector.OnEndReconnecting += SqlInjectorOnOnEndReconnecting;
                }

                return _sqlInjector;
            }
        }

        
        /// <summary>
        /// Posts an information message when the connection comes back and an error message when
        /// reconnecting ends without a connection.
        /// </summary>
        void SqlInjectorOnOnEndReconnecting(bool isConnected)
        {
            string text;
            if (isConnected)
            {
                text = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestored");
                Notify(UGCommand.AddMessage,
                       new NotificationMessage(NotificationMessage.MessageTypes.Information,
                                               text));
            }
            else
            {
                text = ProductManager.ReadResource("App/Strings/ESStrings/ConnectionError");
                Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.Error,
                                                   text));
            }
            
        }

        /// <summary>
        /// The text is formatted only when it holds both {0} and {1}. For example, "attempt {0} of
        /// {1}" with 2 and 5 becomes "attempt 2 of 5"; otherwise the resource text is posted as it
        /// is.
        /// </summary>
        void SqlInjectorOnOnReconnectionAttempt(ObjId serverId, int currentNumber, int totalNumber, bool connectionLost)
        {
            var text = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLost");
            if (text.Contains("{0}") && text.Contains("{1}"))
            {
                text = string.Format(text, currentNumber, totalNumber);
            }
            Notify(UGCommand.AddMessage, 
                new NotificationMessage(NotificationMessage.MessageTypes.Error, text));
        }

        /// <summary>
        /// The cast requires the injector made for SqlServer to be an SQLWrapper; otherwise it
        /// throws InvalidCastException.
        /// </summary>
        public SQLWrapper SqlWrapper
        {
            get
            {
                return (SQLWrapper)SqlInjector;
            }
        }
        public SqlInjectionController SqlInjectionController
        {
            get {
                // Created on first access and cached; the controller passes itself as the owner.
                return _sqlInjectionController ?? (_sqlInjectionController = new SqlInjectionController(this));
            }
        }
        #endregion

        /// <summary>
        /// Only SqlServer maps to the SQL injector; every other type gets the ES injector. Either
        /// way, the call creates the injector if it does not exist yet.
        /// </summary>
        public iInjector GetInjector(InjectionTypes type)
        {
            if (type == InjectionTypes.SqlServer)
            {
                return SqlInjector;
            }
            return EsInjector;
        }

        /// <summary>
        /// Only DrSqlSearch sources use the SQL injector; all others use the ES injector.
        /// </summary>
        public iInjector GetInjector(ObjectSourcesTypes type)
        {
            if (type == ObjectSourcesTypes.DrSqlSearch)
            {
                return SqlInjector;
            }
            return EsInjector;
        }

        /// <summary>
        /// Touching both properties creates both injectors if needed. Each one's log setup result
        /// goes into its own flag.
        /// </summary>
        public void InitInjectorLogs()
        {
            EsLogInited = EsInjector.InitLog(ProductManager.GetLogFolder());
            SqlLogInited = SqlInjector.InitLog(ProductManager.GetLogFolder());
        }

        /// <summary>
        /// Applies the local-time choice to both injectors, creating any that does not exist yet.
        /// </summary>
        public void SetInjectorsTimeZone(bool value)
        {
            EsInjector.SetLocalTimeZone(value);
            SqlInjector.SetLocalTimeZone(value);
        }

        /// <summary>
        /// Opens the ES connect form modally over MainForm with optional prefilled mailbox and
        /// host, and returns how it was closed.
        /// </summary>
        public DialogResult InitEs(string originalMailbox = "", string host = "")
        {
            var form = new ConnectEsForm(this, MainForm.Icon, originalMailbox, host);
            return form.ShowDialog(MainForm);
        }

        /// <summary>
        /// With an objId, the server's domain and credentials prefill both the MailboxCreator and
        /// the settings page; without one, both start blank. The wizard has three pages and starts
        /// by refreshing view 1.
        /// </summary>
        public void CreateMailboxForm(ObjId objId = null)
        {
            ServerInfo server = null;
            if (objId != null)
            {
                server = GetInjector(InjectionTypes.ExchangeServer).GetServerInfo(objId);
            }
            MailboxCreator newMailboxSettings;
            if (server != null)
            {
                newMailboxSettings = new MailboxCreator
                {
                    Server = server.Domain,
                    ServerUserName = server.UserName,
                    ServerPassword = server.Password
                };
            }
            else
            {
                newMailboxSettings = new MailboxCreator();
            }
            var wizardForm = new WizardForm(ProductManager.ReadResource("App/Strings/ESStrings/NewMailbox"), newMailboxSettings,
                                            ProductManager.ReadResource("App/Strings/CreatingMailbox/Buttons/Back"),
                                            ProductManager.ReadResource("App/Strings/CreatingMailbox/Buttons/Next"),
                                            ProductManager.ReadResource("App/Strings/CreatingMailbox/Buttons/Create"),
                                            ProductManager.ReadResource("App/Strings/CreatingMailbox/Buttons/Cancel"));
            if (server != null)
            {
                wizardForm.AddPage(new ServerSettingsPage(server.Domain, server.UserName, server.Password));
            }
            else
            {
                wizardForm.AddPage(new ServerSettingsPage(this));
            }
            wizardForm.AddPage(new UserInformationPage());
            wizardForm.AddPage(new MailboxSettingsPage());
            wizardForm.RefreshView(1);
            if (wizardForm.ShowDialog(MainForm) == DialogResult.OK)
            {
                var mailbox = (MailboxCreator)wizardForm.Data;
                bool isMailboxCreatingInProgress = true;
                // The status thread waits one second and sets the working state only if creation
                // is still running, so a quick creation never shows the busy status. Both threads
                // share the captured flag.
                var statusThread = new Thread(() =>
                {
                    Thread.Sleep(1000);
                    if (isMailboxCreatingInProgress)
                    {
                        CurrentState = State.ST_WORK;
                        Notify(UGCommand.SetCreateMailboxStatus);

                    }
                });
                statusThread.SetApartmentState(ApartmentState.STA);
                statusThread.IsBackground = true;
                statusThread.Start();

                // The worker creates the mailbox, then clears the flag, resets CurrentState and
                // clears the status bar. CreateMailbox logs its own exceptions, so these steps
                // still run after a failure.
                var worker = new Thread(() =>
                    {
                        CreateMailbox(mailbox);
                        isMailboxCreatingInProgress = false;
                        CurrentState = State.ST_NONE;
                        Notify(UGCommand.ClearStatusBar);
                    })
                    {
                        Name = "CreateNewMailbox"
                    };
                worker.SetApartmentState(ApartmentState.STA);
                worker.IsBackground = true;
                worker.Start();
            }
        }

        void CreateMailbox(MailboxCreator mailbox)
        {
            try
            {
                IPAddress ip;
                string exception;
                bool result;
                // A server value that parses as an IP address goes to CreateMailboxByIp; any other
                // value, such as a host name, goes to CreateMailboxByName.
                if (IPAddress.TryParse(mailbox.Server, out ip))
                {
                    result = mailbox.CreateMailboxByIp(mailbox.ServerUserName, mailbox.ServerPassword,
                                                       mailbox.Server, out exception);
                }
                else
                {
                    result = mailbox.CreateMailboxByName(mailbox.ServerUserName, mailbox.ServerPassword,
                                                         mailbox.Server, out exception);
                }

                if (result)
                {
                    // Connects with the new mailbox's own logon only when its database is mounted,
                    // and asks for that mailbox to be selected.
                    if (mailbox.DatabaseIsMounted)
                    {
                        var ci = new ConnectInfo
                            {Host = mailbox.Server, Username = mailbox.UserLogonName, Password = mailbox.Password};
                        ConnectToEsServer(ci, true);
                    }
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.Information,
                                                   ProductManager.ReadResource(
                                                       "App/Strings/CreatingMailbox/Messages/SuccessfullyCreated")));
                }
                else
                {
                    // An empty error text is replaced by a resource hint, so the user always sees
                    // a reason after the failure prefix.
                    if (string.IsNullOrEmpty(exception))
                    {
                        exception = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/CheckESSettings");
                    }
                    Notify(UGCommand.AddMessage,
                           new NotificationMessage(NotificationMessage.MessageTypes.Error,
                                                   ProductManager.ReadResource(
                                                       "App/Strings/CreatingMailbox/Messages/UnableToCreateMailbox") +
                                                   " " + exception));
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged, and no message is posted to the user.
                Log(LogType.Error, "Create Mailbox error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// ConnectToServer takes ci by reference and may update it. OnConnected is sent with that
        /// ci whether or not the connection succeeded. An exception skips the notification and
        /// returns false.
        /// </summary>
        public bool ConnectToEsServer(ConnectInfo ci, bool selectMailbox = false)
        {
            try
            {
                var connected = ConnectToServer(ref ci, selectMailbox);
                Notify(UGCommand.OnConnected, ci);
                return connected;
            }
            catch (Exception e)
            {
                Log(LogType.Error, "ConnectToExchangeServer error: " + e.Message + "  " + e.StackTrace);
                return false;
            }
        }

        public DialogResult InitO365()
        {
            // Opens the Office 365 connect form modally over MainForm and returns its dialog
            // result.
            var form = new ConnectO365Form(this, MainForm.Icon);
            return form.ShowDialog(MainForm);
        }

        public DialogResult InitSql(string originalMailbox = "", string host = "")
        {
            // The SQL connect form is built from the controller alone and shown modally over
            // MainForm.
            var form = new ConnectSqlForm(this);
            return form.ShowDialog(MainForm);
        }
    }
}
