using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using WELVATOR;

namespace belrara
{
	/// <summary>
	/// The start of the main program: it sets up the product's resources and log, reads the command
	/// line and runs the mode it asks for.
	/// </summary>
	public static class Program
	{
		#region Fields

		/// <summary>
		/// Horizontal resolution of the screen (96, 120, 144), read before the first window opens.
		/// </summary>
		public static int dpiX = 96;

		/// <summary>
		/// The switch the console mode did not know, for its BadParametr message.
		/// </summary>
		public static string ErrorParametr = "";

		/// <summary>
		/// The licence-manager switches and the mode each starts. Switches given together join their
		/// modes, so "/lmug /rmcug" starts RunLmNormalUg | RunLmActivateByRMCUg.
		/// </summary>
		public static readonly Dictionary<string, MainMode> LicenseManagerSwitches =
			new Dictionary<string, MainMode>(StringComparer.OrdinalIgnoreCase)
			{
				{ "/lm", MainMode.RunLmNormal },
				{ "/activate", MainMode.RunLmActivate },
				{ "/deactivate", MainMode.RunLmDeactivate },
				{ "/lmug", MainMode.RunLmNormalUg },
				{ "/activateug", MainMode.RunLmActivateUg },
				{ "/deactivateug", MainMode.RunLmDeactivateUg },
				{ "/rmcug", MainMode.RunLmActivateByRMCUg }
			};

		/// <summary>
		/// A resource token in a text: @@path@@ or @@path|argument@@.
		/// </summary>
		private static readonly Regex _resourceToken = new Regex("@@(.*?)@@");

		/// <summary>
		/// Marks a token whose text reports a failure (shown red where the text is rich).
		/// </summary>
		private const string FailMark = "##R";

		#endregion

		[STAThread]
		public static int Main()
		{
			try
			{
				CommonUtils.IsDesignMode = false;
				ProductManager.ReturnMainForm = true;
				XmlManager.Initialize(Application.ExecutablePath);
			}
			catch (Exception error)
			{
				// Without its signed product XML the program has no texts of its own to show.
				MessageBox.Show(error.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}

			string[] args = ParseCommandLine();
			MainMode mode = GetRunMode(args);
			UGStartup.RunMode = mode;
			Logger.Log(LogType.Info, "[Program]Start " + ProductManager.ReadBuildVersion() + ", arguments: " + string.Join(" ", args) + ", mode: " + mode);
			try
			{
				switch (mode)
				{
					case MainMode.Console:
						return RunConsole(args);
					case MainMode.CommandLine:
						return RunBatch();
					case MainMode.RunNormal:
						return RunNormal();
					default:
						return RunLicenseManager(mode);
				}
			}
			catch (Exception error)
			{
				Logger.Log(LogType.Error, "[Program]" + error);
				return WizardMainForm.ShowErrorMessage(error.Message);
			}
			finally
			{
				Logger.FlushXml();
			}
		}

		#region Command line

		/// <summary>
		/// The program's arguments, without the program itself.
		/// </summary>
		public static string[] ParseCommandLine()
		{
			return Environment.GetCommandLineArgs().Skip(1).ToArray();
		}

		/// <summary>
		/// No arguments start the program normally; "/ug" anywhere starts the batch; arguments that are
		/// all licence-manager switches start the licence manager; anything else is the console mode.
		/// </summary>
		public static MainMode GetRunMode(string[] args)
		{
			if (args.Length == 0)
				return MainMode.RunNormal;
			if (args.Any(arg => arg.Equals(UGStartup.UGParam, StringComparison.OrdinalIgnoreCase)))
				return MainMode.CommandLine;

			MainMode mode = MainMode.RunNormal;
			foreach (string arg in args)
			{
				MainMode switchMode;
				if (!LicenseManagerSwitches.TryGetValue(arg, out switchMode))
					return MainMode.Console;
				mode |= switchMode;
			}
			return mode;
		}

		/// <summary>
		/// Replaces each resource token of the text by its text under App/Resources, formatted with the
		/// token's argument: "@@ESDiagnostics/HostText|srv@@" gives "Host: srv" when the resource is
		/// "Host: {0}". A missing resource leaves its path.
		/// </summary>
		public static string ParseString(string text, Installation inst)
		{
			return _resourceToken.Replace(text, token =>
			{
				string[] parts = token.Groups[1].Value.Split('|');
				string path = parts[0].StartsWith(FailMark) ? parts[0].Substring(FailMark.Length) : parts[0];
				string value = inst.Resource("App/Resources/" + path, path);
				return parts.Length > 1 ? string.Format(value, parts.Skip(1).ToArray<object>()) : value;
			});
		}

		#endregion

		#region Run modes

		/// <summary>
		/// The licence step: WizardMainForm checks the licence and opens the licence manager only when
		/// the check fails; the program then ends with it. Otherwise the main window opens as the
		/// licensed or the demo edition.
		/// </summary>
		private static int RunNormal()
		{
			InitializeWindows();
			using (var form = new WizardMainForm(MainMode.RunNormal))
			{
				if (form.IsDisposed)
					return 1;
				if (form.LicenseManagerShown)
				{
					Application.Run(form);
					return 0;
				}
			}
			LicenseVersion edition = ProductManager.GetDllLicenseVersion(null);
			Logger.Log(LogType.Info, "[Program]Licence step passed, edition: " + edition);
			using (var mainForm = new DbMainForm(edition))
			{
				Application.Run(mainForm);
			}
			return 0;
		}

		private static int RunLicenseManager(MainMode mode)
		{
			InitializeWindows();
			using (var form = new WizardMainForm(mode))
			{
				if (!form.IsDisposed)
					Application.Run(form);
			}
			return 0;
		}

		/// <summary>
		/// "/ug &lt;folder&gt;\&lt;mask&gt; &lt;target folder&gt;": each matching file is opened and recovered whole
		/// into its own folder in the target, in silence; the process ends with the check's result.
		/// </summary>
		private static int RunBatch()
		{
			UGStartup.ParseCommandLine();
			Logger.Log(LogType.Info, "[Program]Batch: " + UGStartup.CmdCheckRes + ", " + UGStartup._FilePaths.Count + " file(s) to " + UGStartup._TargetDir);
			if (UGStartup.CmdCheckRes != ConsoleResult.OK)
			{
				WriteResult(UGStartup.CmdCheckRes);
				return (int)UGStartup.CmdCheckRes;
			}
			var controller = new UGController();
			controller.Initialize();
			int recovered = 0;
			foreach (string file in UGStartup._FilePaths)
			{
				if (controller.RecoverFile(file, Path.Combine(UGStartup._TargetDir, Path.GetFileName(file))))
				{
					recovered++;
				}
			}
			Console.WriteLine(UGStrings.SilentCntMask, UGStartup._FilePaths.Count, recovered);
			return (int)UGStartup.CmdCheckRes;
		}

		/// <summary>
		/// The console recoverer's switches, checked first; the exit code is the check's result or the recovery's.
		/// </summary>
		private static int RunConsole(string[] args)
		{
			var recoverer = new ConsoleRecovererPelnerix(args);
			ConsoleResult result = recoverer.CheckCmdParams(true);
			Logger.Log(LogType.Info, "[Program]Console mode: " + result);
			if (result != ConsoleResult.OK)
			{
				WriteResult(result);
				return (int)result;
			}
			return recoverer.StartRecover();
		}

		/// <summary>
		/// Prints the text of a command line's result (App/Strings/CommandLine/Results/&lt;first name of the
		/// value&gt;), with the argument it names.
		/// </summary>
		private static void WriteResult(ConsoleResult result)
		{
			string name = typeof(ConsoleResult).GetFields(BindingFlags.Public | BindingFlags.Static).First(field => result.Equals(field.GetValue(null))).Name;
			Console.WriteLine(ProductManager.ReadResourceDefault("App/Strings/CommandLine/Results/" + name, name), ErrorParametr);
		}

		/// <summary>
		/// Only the modes with windows need a display. The program holds its close mutex until its window
		/// closes.
		/// </summary>
		private static void InitializeWindows()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			CommonUtils.CloseMutex = new Mutex(true, ProductManager.InternalProductHandle + ".Close");
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				dpiX = (int)graphics.DpiX;
			}
		}

		#endregion
	}
}
