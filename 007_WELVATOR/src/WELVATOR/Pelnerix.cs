using System;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections.Generic;
using ZetaLongPaths;
using System.Resources;
namespace WELVATOR
{
	#region ENUMERATION

	/// <summary>
	/// Progress bar states.
	/// </summary>
	public enum ProgressState
	{
		/// <summary>
		/// All four values are negative, so they stay apart from 0 and every positive number.
		/// </summary>
		Hide = -1,
		Previous = -2,
		Static = -3,
		Step = -4
	}

	public enum State
	{
		ST_NONE,	
		ST_PARSING,		
		ST_SAVING,
		ST_PARSINGSAVING,
		ST_WORK,		// a mailbox is being created
		ST_IDLE = ST_NONE
	};

	public enum StatusMessagePriority
	{		
		MP_NORMAL = 0,
		MP_PARSE,
		MP_RECOVER,
		MP_GETITEMS,
		MP_TOPLEVEL
	}

	public enum TimerStateInfo
	{
		ST_START,
		ST_PAUSE
	};



	/// <summary>
	/// Members take implicit values by position. Inserting or removing one shifts every later
	/// value, so new commands belong at the end if values are stored or compared as numbers.
	/// </summary>
	public enum UGCommand
	{
		SetPublisher, // publisher
		HideCtrl,// Hide Control
		ShowCtrl,// Show Control
		ClearCtrl,// Clear Control
		SetImageList,// SET IMAGE LIST
		ClearList, // List -> Clear
		SetListCurNode, // List -> Set Curent node
		ListItemAdded, // List -> List item added
		GettingPreviewNode, // List -> Get preview node begin
		GettingPreviewItem, // List -> Get items for preview
		DspchNotifyGot, // list -> notify from dspch.	
		NodeCheckChanged, // Node check box changed
		ItemCheckChanged, // Item check box changed
		CheckStateInform, // PreviewPane -> Check change in lest of items
		GetCheckedElementsForRecover,// Preview pane, toolbar
		ShowSplashWindow, // main form
		OpenContainer, // main form
		CloseFile, // main form
		TreeCheckRoot, // main form
		RunRecover,
		FillCheckedElementsCount,// toolbar		
		SetStatus, 	// status manager (tool)
		SetStatusEx, // status manager (tool)
		SendTimerInfo,// Progress class (tool)
		SetSilentStatus,// main form
		SetSplitterInfo,// main form
		ReOpenFile,
		GetCheckedTreeNode,
		ShowMsvPages, // ctrl msvtoolpanel
		HideMsvPages, // ctrl msvtoolpanel
		DisableMsvPages, // ctrl msvtoolpanel
		ResetMsvPages, // ctrl msvtoolpanel
		EnableTreeCheckBoxes, // ctrl msv tree view panel
		SetStatusText, // main form	
		SearchFinished,
		ClearSearchPanel, // msvsearch panel
		NoItemsForPreview,
		GotItemsForPreview,
		NeedRefreshPreview,
		SilentNameTooLong,
		SilentOutputNameTooLong,
		SetShowCorruption, // ctrl msv tool panel
		ValidatePreview, // ctrl msv preview panel
		EnableCtrl, // main form - hide when file is open	
		DeleteProcessing,// msvrightpanel ---  progress DialogEx
		OpenFile, // main form
		AddMessage, // message ctrl
		GettingNodeItems, // ctrl msv preview panel, updates toolbar button image .
		FocusItemList, 	// ctrl msv preview panel, // Focus First item
		SearchItemChecked, //  ctrl msv preview panel
		GotSearchItem,	//  //  ctrl msv preview panel
		EnableTreeCheckProcessing,// msv tree view panel
		ShowTree,// main form
		SelectListItemById, // main form
		/// <summary>
		/// This member is kept so the members after it keep their positions.
		/// </summary>
		SelectListItemByIndex, // preserved for compat with old es
		SelectFirstListItem, // main form
		SelectNode,// main form
		ListFillCompleted,// main form
		SelectPreviewTabByIndex,// ctrl msv preview panel
		AddProcessingNode, // progress dialog
		UpdateMarkAll, // msvtool panel
		FocusTree, // main form
		SendContextScroll,
		SwitchToWizard,
		SetNodePreview,
		ReloadFile,// main form
		EnableReloadFile, // main form
		StartSearch, // main form
		CancelStartSearch, // main form
		SaveSettings,// main form
		DisableErrorMessages,// preview data loader -- message logger
		SendTimerTime, // progress class in tools. 
		EnableProgressDialog, // main form control, // silent start dialog
		RestartIndex, // main form
		DisableMessage, // silent wizard form
		ReInitProgress, // progress dialog form ex
		ThemeChanged, // preview data loader
		SecondSplitterStyle3D, // preview data loader
		CanShowSaveTime, // preview data loader
		HideForm,  // progress dialog form ex
		EnableNotificationPanel, // notification ctrl
		ShowNotificationPanel, // notification ctrl
		DisableWebBrowserContextMenu,
		ResetSearchControl, // msv tool panel
		SaveTreePreview, // left panel
		SetTreePreview, // main form
		SetOpenTime, // main form
		SaveLastDisplayedTreeView,// main form
		FileIndexCompleted, // main form
		EnableMenuIndexing, // main form
		ItemSelectionChanged,//  list form
		SetItemListFocus,// list form
		UpdateStatusRange, // list form
		SetInitializingStatus, // list form
		ClearGetitemsStatus, // list form
		SetParentListState, // list form
		SetStatusProgressDialog, // prevview pane, messagectrl
		CollapsListPanel, // prevview pane
		DisableSaveButton, // prevview pane
		ClearStatusBar, // main form
		ClearOpenTimePreview, // main form
		EnableHotkeys,// main form
		ClearSelectedIndices, // item control
		BringToFrontMsvToolbar,// main form
		GetMainForm, // main form -- search in text
		GetMaxIndex, // controls filewindow --> search in text
		SetSearchInText, // filewindow
		SetSelectedNodes, // filewindow
		GetWaitingItemPos, // controls filewindow -- search in text
		GetWaitingItem, // ugcontrols  filewindow -- search in text
		OnSearchItemFound, //  filewindow
		EraseWaitingItemAt, // controls
		ProcessButtons, // msv tool panel
		GetActivePageIndex,
		GetSearchItemsEmulList, // msvitemlistctrl
		FindNode, // mainform
		HideSearchTab, // msv tool panel := hide search RESULT tab
		GetMainFormDisposedFlag, // mainform
		SaveAndFlushSettings,
		AddSearchPreviewTab,
		GetItemListFocus, // GetList().Focused
		GetItemParentNodeById,
		GetCheck,
		GetStateImageIndex,
		DeleteProcessingNode, // message
		ShowTreeDialog,
		ClearSelectedNodes, // main form
		FindFullElementPath,
		GetSelectedNode,
		GetRootNode,
		GetTabPage,
		SetParentStateFlag, // msv tree view panel
		SetNeedCancelOpening, // preview handler, file controller, data handler
		GetNodes, // msv tree panel
		SetActiveControl, // file window
		SetTreeCheckBoxes,
		SetHtmlCheck,
		SetNodeItemCheck, // sets the check box to the value, but don't send event to handler
		GetSearchItemsEmulNodeList,
		PSTEncodingChanged, // connectiondlg.setpstencoding
		OpenSecondDB, // filewindow
		ESConnected, // filewindow
		SplitterMoving, // filewindow
		GetSplitterDistance, // filewindow
		NodeExpand,
		GetTreeRootIdList,
		GetRequestSubLayersList,
		DisconnectES,
		AddNodeInTreeRoot,//dbcontrols
		SetShowMailboxMismatch,
		ShowMailboxesDialog,
		AddMailboxInfo,
		InjectionPerformed,
		ShowHelp,
		CurrentStateChanged,
		// The commands of the LordaRio main window and its controls.
		AddSearchTab,
		AddSqlSearchTab,
		BringToFrontUpdateForm,
		CancelCurrentOperation,
		ChangeSearchVisibility,
		ClearSearchFields,
		ClearSearchStructs,
		CloseDemoBanner,
		ConnectToSavedConnection,
		ControllerInitialized,
		CriticalError,
		CurrentDllChanged,
		DisableAllMessages,
		DisableRecentMenu,
		DisconnectEsTreeControlClick,
		DisconnectServers,
		EnableDestinationTab,
		EnableExportMode,
		EnableSearch,
		FocusPreviewTab,
		FocusSearchScope,
		GetActivePageControlOwned,
		GetActivePageWorkspace,
		GetBtOpenFileState,
		GetComboBoxContainsMouse,
		GetComboBoxLocation,
		GetComboBoxWidth,
		GetPreventCloseSearchFlag,
		GetSearchControl,
		GetSearchQuery,
		GetSearchQueryFocus,
		HideAdvancedSearch,
		HidePageNavigation,
		IsRelatedSqlTabSelected,
		IsSqlQueryTabSelected,
		LoadConnectionInfo,
		LoadSearchFields,
		OnConnected,
		OpenFileByName,
		RefreshScopeText,
		ReloadRecentFiles,
		RemoveSavedConnection,
		ReopenDatabaseWithLogs,
		RequestMailboxes,
		RequestPassword,
		ResetSubnodesCountGotFlag,
		SaveCurrentPageQuery,
		SaveFocusedControlBeforeShowSearch,
		SearchFormClosed,
		SearchFormTextChanged,
		SearchQueryChanged,
		SelectSearchControl,
		SelectTab,
		SetCreateMailboxStatus,
		SetLastShownYesNoForm,
		SetLiveServerMode,
		SetPreventShowSearchFlag,
		SetScopeText,
		SetScopeTextUserDefined,
		SetSearchControlState,
		SetSearchPreventCloseOnLoseFocus,
		SetShowRemoveFolderWarning,
		SetTabCaption,
		SetUpdateFormOwner,
		ShowAdvancedSearch,
		ShowPreview,
		ShowSpecificAdvancedSearch,
		ShowStandardInjectionForm,
		StartDialogCloseAnimation,
		UpdateSearchTabFoundCount,
		PstEncodingChanged = PSTEncodingChanged
	};


	/// <summary>
	/// Members take implicit values by position. Reordering them changes the numbers any stored or
	/// passed value refers to.
	/// </summary>
	public enum UGMenuItems
	{
		OpenFile,
		CancelOpenFile,
		OpenPartition,
		CancelOpenPartition,
		SaveFile,
		CancelSaveFile,
		Wizard,
		OpenES,
		SaveToES,
		CancelSaveToES,
		StandardSaveToES,
		CancelStandardSaveToES		
	}


	/// <summary>
	/// Show and Hide are separate members from Enable and Disable, so one action changes only
	/// visibility or only enabled state.
	/// </summary>
	public enum UGMenuItemsActions
	{
		Show,
		Hide,
		Enable,
		Disable
	}
	#endregion


	#region DELEGATE
	public delegate void UGVisibilityChangedDelegate(UGVisibilityEventArgs e);
	#endregion
}
namespace WELVATOR.UserControls
{
	#region ENUM
	public enum AsfResult
	{
		Error,
		Added,
		NotAdded
	}


	public enum SearchField
	{
		HasWords,
		DoesntHaveWords,
		From,
		To,
		Subject,
		HasAttach,
		DateFrom,
		DateTo	
	}
	#endregion ENUM
}
namespace WELVATOR.UGControls
{
	#region ENUMERATION
	enum SortType
	{
		SORT_NODE,
		SORT_ASC,
		SORT_DESC
	};
	#endregion

	#region STRUCT

	public struct NodeCheckChangedEnum
	{
		public Int32 state;
		public AsyncClient.DataTypes.Full.ObjId obj_id;
	}

	/// <summary>
	/// Id on its own may not identify a node, so the node is identified by Id and RootId together.
	/// </summary>
	public struct NodeId
	{
		public ulong Id;
		public ulong RootId;
	}

	#endregion

}

namespace ZetaLongPaths.Native
{
	#region ENUMERATION
	/// <summary>
	/// The values 1 to 5 match the Win32 CreateFile creation dispositions and are passed to native
	/// code as they stand.
	/// </summary>
	public enum CreationDisposition : uint
	{
		New = 1,
		CreateAlways = 2,
		OpenExisting = 3,
		OpenAlways = 4,
		TruncateExisting = 5
	}

	/// <summary>
	/// These are the Win32 GENERIC_* access rights and can be combined with |, for example
	/// GenericRead | GenericWrite.
	/// </summary>
	[Flags]
	public enum FileAccess : uint
	{
		GenericRead = 0x80000000,
		GenericWrite = 0x40000000,
		GenericExecute = 0x20000000,
		GenericAll = 0x10000000
	}

	/// <summary>
	/// None (0) means no sharing. Read, Write and Delete are single bits that can be combined.
	/// </summary>
	[Flags]
	public enum FileShare : uint
	{
		None = 0x00000000,
		Read = 0x00000001,
		Write = 0x00000002,
		Delete = 0x00000004
	}
	#endregion
}

namespace belrara.ibr_exec
{
	#region enumeration and delegate
	#region server type enum
	// Type of server in our native project
	public enum ServerType
	{
		InterBase,
		FireBird,
		Unknown
	}
	#endregion //server type enum
	#endregion //enumeration and delegate
}

namespace belrara
{
	#region delegate
	/// <summary>
	/// The native side calls this delegate as cdecl. The managed delegate instance must stay
	/// referenced for as long as native code may call it, or it can be collected.
	/// </summary>
	[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	// progress hook command for mysql_exec_scripts wrap 
	public delegate void _OnExecScriptProgress(string path, int progress);
	#region process_info_callback
	// structure process_info_callback used in different cpp parts
	[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	// callback that signals when batch is done. 
	public delegate void _OnExecScriptComplete(String path, int done, int errors);
	#endregion // process_info_callback
	#endregion
	#region enum
	#region exec_Errors
	/// <summary>
	/// Internal errors in mysql_exec_scripts
	/// </summary>
	enum exec_Errors
	{
		/// <summary>
		/// Every value is negative, so none of them can be mistaken for 0.
		/// </summary>
		MYSQL_ERROR = -1,
		COULD_NOT_LOAD_DLL = -2,
		IMPORTER_DOES_NOT_EXIST = -3,
		COULD_NOT_OPEN_FILE = -4,
		COULD_NOT_CREATE_LOG = -5,
		IMPORT_WAS_CANCELED = -6,
		COULD_NOT_FIND_SCRIPTS = -7,
		COULD_NOT_COPY_FILE = -8
	}
	#endregion // exec_Errors
	#region normSubState
	/// <summary>
	/// Признак normal состояния для msv
	/// </summary>
	internal enum NormalSubState
	{
		None, // Размер БД в пределах нормы
		DemoSizeStd, // Размер БД немного превысил норму для версии Standard
		DemoSizeEnt // Размер БД немного превысил норму для версии Enterprise
	}
	#endregion //normSubState
	#region errSubState
	/// <summary>
	/// Признак error состояния для msv
	/// </summary>
	internal enum ErrorSubSate
	{
		CountLimit, // превышение счетчика в MSV
		SizeLimit,	// превышение размера БД в MSV
		System, // Ошибки работы приложения
		PathTooLong // Слишком длинный путь открываемого файла
	}
	#endregion //errSubState
	#region warnSubState
	/// <summary>
	/// Признак warning состояния для msv
	/// </summary>
	internal enum WarningSubSate
	{
		Network, // Попытка открыть файл по сети
		Extension, // Неизвестное расширение файла
		AssociatedFileNotFound, // отсутствие ассоциированного файла
		NeedCheckProduct, // Сервер не смог проверить продукт
		ProductNotDetected // Нет ни одного установленного Майкрософт Офис
	}
	#endregion //warnSubState
	#region NoteType
	/// <summary>
	/// админское состояние ресурса "Сообщения для пользователя"
	/// </summary>
	public enum NoteType
	{
		Normal,
		Warning,
		Error
	}
	#endregion //NoteType
	#region TreeViewStateImages
	public enum TreeViewStateImages
	{
		Unchecked,
		Checked,
		Indeterminate
	}
	#endregion //TreeViewStateImages
	#region UiOffsets
	/// <summary>
	/// Перечисление для смещений
	/// </summary>
	public enum UiOffsets
	{
		// Смещение для заголовка
		VerticalOffset = 12,
		// Смещение для разделителя
		VerticalPadding = 4,
		// Смещение от левого края
		LeftPadding = 16,
		// смещение от правого края
		RightPadding = 16
	};
	#endregion //UiOffsets
	#region CmdArgs
	/// <summary>
	/// Each member is a distinct power of two, so parsed arguments can be combined and tested with
	/// &amp;. A new member needs the next free bit, 131072.
	/// </summary>
	[Flags]
	internal enum CmdArgs
	{
		None = 0,
		FileMaskPath = 1,
		OutputDir = 2,
		S = 4,
		RunDemo = 8,
		Pwd = 16,
		LogPath = 32,
		OutputFormat = 64,
		TempDir = 128,
		FileName = 256,
		Resursive = 512,
		Sflat = 1024,
		RecoverToCommonDir = 2048,
		InputFormat = 4096,
		Replace = 8192,
		Report = 16384,
		Hash = 32768,
		DataFormat = 65536,
	}
	#endregion //CmdArgs
	#region CommandType
	/// <summary>
	/// Типы команд, определяет режим парсинга аргументов командной строки
	/// </summary>
	internal enum CommandType
	{
		/// <summary>
		/// NotDetect is the default value 0, so an unassigned CommandType reads as not detected.
		/// </summary>
		NotDetect,
		List,
		File,
		Dir,
		Mask
	};
	#endregion //CommandType
	#region MainMode
	/// <summary>
	/// The LM members come in two sets, with and without the UG suffix. NoRunParam comes last.
	/// Flag values: WizardMainForm runs the combined mode RunLmNormalUg | RunLmActivateByRMCUg.
	/// </summary>
	[Flags]
	public enum MainMode
	{
		RunNormal = 0,
		RunLMNormal = 1,
		RunLMActivate = 2,
		RunLMDeactivate = 4,
		RunLMNormalUG = 8,
		RunLMActivateUG = 16,
		RunLMDeactivateUG = 32,
		RunCommandLine = 64,
		NoRunParam = 128,
		RunLmActivateByRMCUg = 256,
		RunLmNormal = RunLMNormal,
		RunLmActivate = RunLMActivate,
		RunLmDeactivate = RunLMDeactivate,
		RunLmNormalUg = RunLMNormalUG,
		RunLmActivateUg = RunLMActivateUG,
		RunLmDeactivateUg = RunLMDeactivateUG,
		Console = RunCommandLine,			// the console recoverer: engine forms go to the console
		CommandLine = 512				// the silent /ug batch: demo limits go to the console
	};
	#endregion //MainMode
	#region RunFlags
	/// <summary>
	/// OK is 0, the default, and is the only value that lets the run continue. Every other value
	/// stops the run or, for ShowHelp, shows help.
	/// </summary>
	public enum ConsoleResult
	{
		OK,						// Все ок, продолжаем
		NoRun,						// Мод без запуска самого seltera
		CommandLineNotSupported,				// Командная строка не поддерживается в UGAPP модах
		InvalidTargetDir,					// Не везде указан целевой каталог
		FileDirNotExists,					// Не найден указанный файл или каталог
		FileNotExists,						// Не найден указанный файл
		FileDirEmpty,						// Задан пустой файл/каталог
		BadArgsCount,						// Неверное количество аргументов
		InvalidSign,						// Неверный знак (разделитель)
		NoArguments,						// Не задано аргументов
		LogPathNotExists,					// Указанный каталог для log-файла не существует
		TempDirNotExists,					// Указанный временный каталог не существует
		ShowHelp,						// Нужно показать help
		FilelistNotFound,					// не указан /fl или /fl не существует
		InvalidFileInFilelist,					// неверный файл в /flp
		SfNotSupported,						// /sf можно использовать только с флагом /fp. Устарело
		SfOfNotEqual,						// /sf и /of не совпадают
		OfBadFormat,						// Неправильный формат /of
		OfNotSupported,						// Неподдерживаемый формат /of
		FiBadFormat,						// Неправильный формат /fi
		SfManyFiles,						// В /fp должен быть указан один файл
		SfNoFilename,						// В /fp не указано имя файла
		CommonDirNotSupported,					// Common не поддерживается
		FileListWrongType,					//неверный тип файла должен быть .lst
		UnknownArgument,					// неизвестные аргументы
		BadCombinationSourceDest,				// Неправильное комбинирование источника и приемника вывода
		BadCombinationS,					// Неправильное комбинирование флага /s
		BadCombinationSflat,					// Неправильное комбинирование флага /sflat
		BadParametr,						// Плохой параметр
		NOARGUMENTS = NoArguments,				// the names UGStartup gives the same results
		BADRGUMENTSCOUNT = BadArgsCount,
		FILEDIRDOESNTEXIST = FileDirNotExists,
		FILEDIRISEMPTY = FileDirEmpty,
		TARGETDIRDOESNTEXIST = InvalidTargetDir,
		COMMANDLINENOTSUPPORTED = CommandLineNotSupported
	};
	#endregion //RunFlags
	#region OR_Codes
	/// <summary>
	/// Коды возврата запускаемых приложений
	/// </summary>
	public enum OR_Codes
	{
		// SELTERA:нормальное завершение
		or_ok = 0,
		// SELTERA:нормальное завершение, файл частично прочитан
		or_ok_inp = -11,
		/// <summary>
		/// Codes named or_ok_* are negative even though they mean success, so success cannot be
		/// tested with a check for zero or for a value of 0 or more.
		/// </summary>
		or_ok_manypst = -17,
		or_ok_comp_fonts = -26,
		or_ok_pelnerix_oversize = -27,
		or_ok_need_wpr = -29,
		or_ok_ad_notfound = -30,
		/// <summary>
		/// The codes are not in numeric order and have gaps. Look a value up by its name, not by
		/// where it sits in the list.
		/// </summary>
		or_orcmn = -1,
		// SELTERA: Внутренняя ошибка
		or_internal = -2,
		or_ntr = -3,
		or_crf = -4,
		or_cwf = -5,
		// SELTERA: Ошибка при выделении памяти
		or_enomem = -6,
		// SELTERA: Исходный файл -- PST-файл
		or_ispstfile = -7,
		or_otlopen = -8,
		or_bad_password = -10,
		or_sqlopen = -12,
		or_cnmsisam = -15,
		or_cnmsofd = -16,
		or_invover = -18,
		or_enodisk = -20,
		// SELTERA:Не создается временный каталог
		or_notemp = -22,
		or_efsnopwd = -23,
		or_accessdmg = -24,
		or_accessrec = -25,
		or_nojetdll = -28,
		or_toolongresultpath = -31,
		or_cnppt = -100,
		// SELTERA: Ошибка MAPI
		or_cnmapi = -200,
		// SELTERA: Ошибка DAO
		or_cndao = -300,
		// SELTERA: Ошибка формата MS Access
		or_cnaccess = -400,
		// SELTERA:Outlook не найден или требуется перезагрузка Outlook
		or_cnoutlook = -500,
		or_cnwapi = -600,
		or_cnmny = -700,
		or_mny_tpl_err = -701,
		or_ad_domain_ctr_notfound = -800,
		// Already running application
		or_con_already_runned = -777,
		or_cnusrcnc = -1000,
		// Outlook приложение не найдено (на этой машине)
		or_outlnotdetected = -1666,
		or_wrong_enterprise_detect = -2000,
		or_ad_notcreate = -2100,
		/// <summary>
		/// The value -32 is declared out of order, near the end of the list.
		/// </summary>
		or_extensionnotsupported = -32,
		or_time_is_up = -3000,
		TamperedDll = -3001,
	};
	#endregion //OR_Codes
	#region Product Codes
	/// <summary>
	/// Код продукта
	/// </summary>
	public enum ProductCodes
	{
		/// <summary>
		/// The codes are set explicitly and declared out of numeric order, for example pelnerix = 10
		/// comes before mr = 09. Each number must stay unique so that converting a number back to
		/// its name gives one member.
		/// </summary>
		xr = 00,
		wr = 01,
		ppr = 02,
		ar = 03,
		er = 04,
		msr = 05,
		olr = 06,
		oer = 07,
		pelnerix = 10,
		mr = 09,
		zr = 08,
		dbf = 11,
		fmr = 26,
		sar = 48,
		reg = 21,
		adr = 30,
		bkr = 22,
		btr = 31,
		onr = 25,
		fru = 43,
		uol = 42,
		wkx = 12,
		esd = 47,
		wkd = 17,
		sbr = 15,
		psr = 24,
		pbr = 13,
		ibr = 18,
		ora = 19,
		pir = 23,
		mhd = 35,
		mhi = 36,
		mhf = 37,
		mhv = 50,
		oow = 34,
		myr = 20,
		pdf = 33,
		dbr = 54,
		wpr = 32,
		spr = 45,
		ooc = 39,
		mhc = 38,
		lnr = 27,
		spd = 46,
		pgr = 41,
		wkw = 14,
		esv = 44,
		mhr = 40,
		phr = 49,
		prr = 28,
		prs = 29,
		pxr = 16,
		qbr = 51,
		/// <summary>
		/// The @ prefix lets the name or be used as an identifier.
		/// </summary>
		@or = 53,
		orm = 55,
		mlc = 56,
		mhs = 57,
		wkr = 58,
		mls = 59,
		orx = 60
	};
	#endregion //Product Codes
	#endregion //enum
	#region struct
	#region WinTrustDataChoice
	/// <summary>
	/// These values match the WINTRUST_DATA union choice constants of the Windows trust API.
	/// </summary>
	internal enum WinTrustDataChoice : uint
	{
		File = 1,
		Catalog = 2,
		Blob = 3,
		Signer = 4,
		Certificate = 5
	}
	#endregion //WinTrustDataChoice
	#region WinTrustDataStateAction
	/// <summary>
	/// These match the WINTRUST_DATA state actions. After a Verify that keeps state, a call with
	/// Close is needed to release that state.
	/// </summary>
	internal enum WinTrustDataStateAction : uint
	{
		Ignore = 0x00000000,
		Verify = 0x00000001,
		Close = 0x00000002,
		AutoCache = 0x00000003,
		AutoCacheFlush = 0x00000004
	}
	#endregion //WinTrustDataStateAction
	#region WinTrustDataUIChoice
	/// <summary>
	/// These match the WINTRUST_DATA UI choices. None (2) means no UI is shown.
	/// </summary>
	internal enum WinTrustDataUIChoice : uint
	{
		All = 1,
		None = 2,
		NoBad = 3,
		NoGood = 4
	}
	#endregion //WinTrustDataUIChoice
	#region WinTrustDataRevocationChecks
	/// <summary>
	/// None (0) means no revocation check. WholeChain (1) means the whole certificate chain is
	/// checked.
	/// </summary>
	internal enum WinTrustDataRevocationChecks : uint
	{
		None = 0x00000000,
		WholeChain = 0x00000001
	}
	#endregion //WinTrustDataRevocationChecks
	#region WinTrustDataUIContext
	/// <summary>
	/// These match the WINTRUST_DATA UI context values, which start at 0.
	/// </summary>
	internal enum WinTrustDataUIContext : uint
	{
		Execute = 0,
		Install = 1
	}
	#endregion //WinTrustDataUIContext
	#endregion //struct
	#region class
	#region EmptyDelegate
	/// <summary>
	/// Делегат для разрыва связи между orcmn и GUI
	/// </summary>
	public delegate void EmptyDelegate();
	#endregion
	#region ConnectInfo
	/// <summary>
	/// Структура для структурирования ориентированных  
	/// на подключение к системе данных
	/// </summary>
	public struct ConnectInfo
	{
		/// <summary>
		/// Password is held as a plain string.
		/// </summary>
		public string Host;
		public string Mailbox;
		public string Username;
		public string Password;
		public AsyncClient.DataTypes.Full.BaseId rootNode;
		public string muneItemText;
		public LordaRio.UI.Common.InjectionTypes InjectionType;
		public bool FromFile;							// read from the saved connections
		public AsyncClient.DataTypes.Full.ObjId MainSourceNode;			// the connection's node in the destination tree
		public AsyncClient.DataTypes.Full.ObjId ServerNode;
	};
	#endregion //ConnectInfo
	#endregion //class
}
namespace activation
{
	/// <summary>
	/// Класс для хранения кодов ошибок
	/// </summary>
	public enum ErrorCodes
	{
		/// <summary>
		/// ERR_OK is 0 and the other codes follow by position, so inserting a member changes every
		/// later number.
		/// </summary>
		ERR_OK = 0, // Все успешно
		ERR_SOCKET,	// Возникла ошибка при создании сокета для связи с сервером
		ERR_CONNECT, // Произошла ошибка при подключении к серверу									
		ERR_SEND, // Невозможно отправить данные на сервер	
		ERR_RECEIVE, // Невозможно получить данные от сервера
		ERR_REQUEST, // Узнать порядковый номер регистрационной записи невозможно
		ERR_BAD_RESPOND, // Получен неправильный ответ сервера
		ERR_RSA, // Невозможно получить соответствие между закрытым и открытом ключами RSA
		ERR_BUFFER, // Ошибка при распределении памяти для буфера
		ERR_INTER_SERVER, // Внутренняя ошибка сервера
		ERR_CANCEL_RECORD, // Регистрационная запись отменена
		ERR_LIMIT_RECORDS, // Превышен общий лимит на число активированных копий продукта
		ERR_HIDS_LIMIT, // Превышен лимит на число активированных копий продукта с заданным hid
		ERR_UNKNOWN_KEY, // По заданным параметрам не найдено информации
		/// <summary>
		/// ERR_UNKNOWN_ERROR is last and covers any failure not listed above.
		/// </summary>
		ERR_UNKNOWN_ERROR // Неизвестная ошибка
	};
}
