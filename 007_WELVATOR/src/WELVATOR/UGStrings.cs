/*
 * Serves user-interface text (button captions, status lines, messages, format masks) read through
 * one shared Installation object. Each value is fetched by a slash-separated key together with an
 * English text. Most values are static fields filled once when the type initializes. A few are
 * properties that query on every read. Refresh reassigns the fields so they pick up what the
 * Installation currently returns. The class keeps no state besides Inst and these strings.
 */
using belrara;
using System.Windows.Forms;

namespace WELVATOR
{
	/// <summary>
	/// Holds nothing per instance, so callers reach every member through the type name.
	/// </summary>
	public class UGStrings
	{
		/// <summary>
		/// Unlike the fields below, these three properties call Inst.Resource on every get, so they
		/// follow the current resource data without Refresh. The '&amp;' is the WinForms access-key
		/// marker: "S&amp;earch" shows as "Search" with Alt+E as its shortcut.
		/// </summary>
		public static string bStartSearchText{
			get {return Inst.Resource("App/UG/StartSearch", "S&earch"); }
		}

		public static string bStopSearchText{
			get{ return Inst.Resource("App/UG/StopSearch", "Stop S&earch"); }
		}

		public static string EntireDbText{
			get{ return Inst.Resource("App/UG/EntireDB", "Entire database"); }
		}

		/// <summary>
		/// Must stay above the field initializers that use it, because static fields initialize in
		/// textual order. Moved below them, Inst would still be null when ReadyText is set, and
		/// type initialization would fail.
		/// </summary>
		static Installation Inst = new Installation(Application.ExecutablePath, false);

		#region Resources

		/// <summary>
		/// Each field captures its text once, when the class first initializes, and keeps it until
		/// Refresh runs.
		/// </summary>
		public static string ReadyText = Inst.Resource("App/UG/ReadyText", "Ready");
		public static string HelpStartPage = Inst.Resource("App/HelpStartPage", "overview.html");
		public static string NodeCanceledText = Inst.Resource("App/UG/NodeCanceledText", "Canceled");
		public static string ProcessingText = Inst.Resource("App/UG/ProcessingText", "Processing");
		public static string NdrText = Inst.Resource("App/UG/NdrText", "No data to recover detected");
		public static string SplashText = Inst.Resource("App/UG/SplashText", "Detecting available data sources... Please wait.");
		public static string StGetPartText = Inst.Resource("App/UG/StGetPartText", "Getting partition information...");
		public static string StGetFileText = Inst.Resource("App/UG/StGetFileText", "Getting file information...");
		public static string StGetItemsText = Inst.Resource("App/UG/StGetItemsText", "Getting node items...");
		public static string StCloseEngText = Inst.Resource("App/UG/StCloseEngText", "Shutting Down Engines...");
		public static string SiteUrl = Inst.Resource("App/UG/SiteUrl", "http://www.datavendor.example/");
		public static string NdrUrl = Inst.Resource("App/UG/NdrUrl", "http://www.datavendor.example/");
		public static string NdrFormText = Inst.Resource("App/UG/NdrFormText", "No data to recover detected.\n\nWant a professional second opinion by a data \nrecovery expert? Order a paid file review at:");
		public static string NoMoreMemoryText = Inst.Resource("App/UG/NoMoreMemoryText", "Not enough memory to proceed. \nPlease close some processes to free memory \nand restart the application.");
		public static string NoMoreMemoryTextLight = Inst.Resource("App/UG/NoMoreMemoryTextLight", "Not enough memory to proceed");
		/// <summary>
		/// The key embeds Inst.CurrentProduct, so each product reads its own entry. Refresh does
		/// not reassign this field or ConnectionBreakNodeText below, so both keep the text read at
		/// type initialization.
		/// </summary>
		public static string ConnectionBreakText = Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ConnectionBreak", "Unable to re-establish connection to EDB file. \nPlease check settings and reopen the database.");
		public static string ConnectionBreakNodeText = Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ConnectionBreakNodeText", "No connection");

		/// <summary>
		/// Composite format mask for string.Format: with 10 and 7 it gives "Total files: 10,
		/// Recovered files: 7".
		/// </summary>
		public static string SilentCntMask = Inst.Resource("App/UG/SilentCntMask", "Total files: {0}, Recovered files: {1}");
		public static string CntMask = Inst.Resource("App/UG/CntMask", "Selected: {0} nodes, {1} items");

		/// <summary>
		/// Contains HTML &lt;br&gt; breaks. The {n:d2} specifiers pad integers to two digits, so 1,
		/// 5 and 9 give "File recovery time: 01:05:09".
		/// </summary>
		public static string SilentRecTime = Inst.Resource("App/UG/SilentRecTime", "<br>File recovery time: {0:d2}:{1:d2}:{2:d2}<br><br>");
		/// <summary>
		/// {0} is filled with the caption of a button, giving a sentence that names which button to
		/// click.
		/// </summary>
		public static string SilentSelAnotherFile = Inst.Resource("App/UG/SilentSelAnotherFile", "<br>Click {0} button to process another file<br><br>");
		public static string SilentCancelText = Inst.Resource("App/UG/SilentCancelText", "<br><br> Recovery cancelled by user <br>");


		public static string ExitFormText = Inst.Resource("App/UG/ExitFormText", 
			"Some actions are in progress. Exit anyway?");
		public static string ExitFormCaption = Inst.Resource("App/UG/ExitFormCaption", "Confirm Exit");
		public static string InvalidDateFormatText = Inst.Resource("App/UG/Messages/InvalidDateRangeSubmitted", "Invalid date range submitted. Please enter both the beginning and the end of the desired time period.");
		public static string SearchIn = Inst.Resource("App/UG/SearchIn", "Search in: ");
		/// <summary>
		/// Both captions carry '&amp;' access-key markers, so O and C act as Alt shortcuts on the
		/// buttons that use them.
		/// </summary>
		public static string OKText = Inst.Resource("App/UG/OK", "&OK");
		public static string CancelText = Inst.Resource("App/UG/Cancel", "&Cancel");
		public static string bMarkAllText = Inst.Resource("App/UG/MarkAll", "&Mark All");
		public static string bUnMarkAllText = Inst.Resource("App/UG/UnmarkAll", "Un&mark All");
		/// <summary>
		/// Ends with &lt;br&gt;, so consecutive formatted entries each stay on their own line when
		/// shown as HTML.
		/// </summary>
		public static string RecoveringFileText = Inst.Resource("App/UG/RecoveringFileText", "Recovering file: {0} <br>");

		/// <summary>
		/// The 220 and 260 figures appear only inside these message texts; nothing in this class
		/// measures a path.
		/// </summary>
		public static string PathTooLongText = Inst.Resource("App/UG/PathTooLongText", "Length of the path to file is more than 220 symbols total. Recovery is impossible until the file is renamed/moved so that the path length is less than 220 symbols.");
		public static string OutputPathTooLong = Inst.Resource("App/Resources/ui/Errors/PathTooLong", "Length of the output path for file is more than 260 symbols total. Recovery is impossible until the file is renamed/moved so that the output path length is less than 260 symbols.");
		/// <summary>
		/// Like ConnectionBreakText, the key depends on Inst.CurrentProduct, but this one is
		/// reassigned by Refresh.
		/// </summary>
		public static string StatusCancelText = Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/UG/StatusCancelText", "Ready (file opened partially)");
		public static string IndexingStatus = Inst.Resource("App/UG/Indexing", "Indexing {0}/{1}...");

		public static string SortByMatch = Inst.Resource("App/UG/SearchStrings/SortByMatch", "Sort by match");
		public static string SortByDate = Inst.Resource("App/UG/SearchStrings/SortByDate", "Sort by date");
		/// <summary>
		/// Three arguments: first shown match, last shown match and total. For example, 21, 40 and
		/// 57 give "Matches 21 to 40 of 57".
		/// </summary>
		public static string SearchMatchesMask = Inst.Resource("App/UG/SearchStrings/SearchMatchesMask", "Matches {0} to {1} of {2}");
		public static string SortAscHint = Inst.Resource("App/UG/SearchStrings/SortAscending", "Sort ascending");
		public static string SortDescHint = Inst.Resource("App/UG/SearchStrings/SortDescending", "Sort descending");
		public static string FoundMatchesMask = Inst.Resource("App/UG/SearchStrings/FoundMatchesMask", "Found {0} matches");

		public static string IndexingInProgress = Inst.Resource("App/UG/IndexingInProgress", "Database indexing is still in progress, search results may be incomplete.");

		public static string ParseCanceled = Inst.Resource("App/UG/ParseCanceled", 
			"Database opening was cancelled by user.");

		public static string SavingCanceled = Inst.Resource("App/UG/Messages/CancelSaving", "Saving process was cancelled by user.");

		public static string OpenInNewTab = Inst.Resource("App/UG/OpenInNewTab", "Open in new tab");
		public static string LoadTime = Inst.Resource("App/UG/LoadTime", "Load time:");
		public static string Initializing = Inst.Resource("App/UG/Initializing", "Initializing...");

		#endregion

		/// <summary>
		/// Repeats the field lookups in the same order, using the same keys. Fields read earlier by
		/// callers are not updated in place. Values already copied into controls keep the old text
		/// until they are read again.
		/// </summary>
		public static void Refresh()
		{
			// The product-dependent keys are resolved here through the current
			// Inst.CurrentProduct, the same Installation created at type initialization.
			ReadyText = Inst.Resource("App/UG/ReadyText", "Ready");
			HelpStartPage = Inst.Resource("App/HelpStartPage", "overview.html");
			NodeCanceledText = Inst.Resource("App/UG/NodeCanceledText", "Canceled");
			ProcessingText = Inst.Resource("App/UG/ProcessingText", "Processing");
			NdrText = Inst.Resource("App/UG/NdrText", "No data to recover detected");
			SplashText = Inst.Resource("App/UG/SplashText", "Detecting available data sources... Please wait.");
			StGetPartText = Inst.Resource("App/UG/StGetPartText", "Getting partition information...");
			StGetFileText = Inst.Resource("App/UG/StGetFileText", "Getting file information...");
			StGetItemsText = Inst.Resource("App/UG/StGetItemsText", "Getting node items...");
			StCloseEngText = Inst.Resource("App/UG/StCloseEngText", "Shutting Down Engines...");
			SiteUrl = Inst.Resource("App/UG/SiteUrl", "http://www.datavendor.example/");
			NdrUrl = Inst.Resource("App/UG/NdrUrl", "http://www.datavendor.example/support");
			NdrFormText = Inst.Resource("App/UG/NdrFormText", "No data to recover detected.\n\nWant a professional second opinion by a data \nrecovery expert? Order a paid file review at:");
			NoMoreMemoryText = Inst.Resource("App/UG/NoMoreMemoryText", "Not enough memory to proceed. \nPlease close some processes to free memory \nand restart the application.");
			NoMoreMemoryTextLight = Inst.Resource("App/UG/NoMoreMemoryTextLight", "Not enough memory to proceed");

			SilentCntMask = Inst.Resource("App/UG/SilentCntMask", "Total files: {0}, Recovered files: {1}");
			CntMask = Inst.Resource("App/UG/CntMask", "Selected: {0} nodes, {1} items");

			SilentRecTime = Inst.Resource("App/UG/SilentRecTime", "<br>File recovery time: {0:d2}:{1:d2}:{2:d2}<br><br>");
			SilentSelAnotherFile = Inst.Resource("App/UG/SilentSelAnotherFile", "<br>Click {0} button to process another file<br><br>");
			SilentCancelText = Inst.Resource("App/UG/SilentCancelText", "<br><br> Recovery cancelled by user <br>");


			ExitFormText = Inst.Resource("App/UG/ExitFormText", 
				"Some actions are in progress. Exit anyway?");
			ExitFormCaption = Inst.Resource("App/UG/ExitFormCaption", "Confirm Exit");
			InvalidDateFormatText = Inst.Resource("App/UG/Messages/InvalidDateRangeSubmitted", "Invalid date range submitted. Please enter both the beginning and the end of the desired time period.");
			SearchIn = Inst.Resource("App/UG/SearchIn", "Search in: ");
			OKText = Inst.Resource("App/UG/OK", "&OK");
			CancelText = Inst.Resource("App/UG/Cancel", "&Cancel");
			bMarkAllText = Inst.Resource("App/UG/MarkAll", "&Mark All");
			bUnMarkAllText = Inst.Resource("App/UG/UnmarkAll", "Un&mark All");
			RecoveringFileText = Inst.Resource("App/UG/RecoveringFileText", "Recovering file: {0} <br>");

			PathTooLongText = Inst.Resource("App/UG/PathTooLongText", "Length of the path to file is more than 220 symbols total. Recovery is impossible until the file is renamed/moved so that the path length is less than 220 symbols.");
			OutputPathTooLong = Inst.Resource("App/Resources/ui/Errors/PathTooLong", "Length of the output path for file is more than 260 symbols total. Recovery is impossible until the file is renamed/moved so that the output path length is less than 260 symbols.");
			// Uses the product-specific key again, so the text tracks whatever product Inst
			// reports at the moment Refresh runs.
			StatusCancelText = Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/UG/StatusCancelText", "Ready (file opened partially)");
			IndexingStatus = Inst.Resource("App/UG/Indexing", "Indexing {0}/{1}...");

			SortByMatch = Inst.Resource("App/UG/SearchStrings/SortByMatch", "Sort by match");
			SortByDate = Inst.Resource("App/UG/SearchStrings/SortByDate", "Sort by date");
			SearchMatchesMask = Inst.Resource("App/UG/SearchStrings/SearchMatchesMask", "Matches {0} to {1} of {2}");
			SortAscHint = Inst.Resource("App/UG/SearchStrings/SortAscending", "Sort ascending");
			SortDescHint = Inst.Resource("App/UG/SearchStrings/SortDescending", "Sort descending");
			FoundMatchesMask = Inst.Resource("App/UG/SearchStrings/FoundMatchesMask", "Found {0} matches");

			IndexingInProgress = Inst.Resource("App/UG/IndexingInProgress", "Database indexing is still in progress, search results may be incomplete.");

			ParseCanceled = Inst.Resource("App/UG/ParseCanceled", 
				"Database opening was canceled by user.");

			SavingCanceled = Inst.Resource("App/UG/Messages/CancelSaving", "Saving process was canceled by user.");

			OpenInNewTab = Inst.Resource("App/UG/OpenInNewTab", "Open in new tab");
			LoadTime = Inst.Resource("App/UG/LoadTime", "Load time:");
			Initializing = Inst.Resource("App/UG/Initializing", "Initializing...");
		}

	}
}
