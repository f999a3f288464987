using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace belrara
{
	/// <summary>
	/// The console mode: the file given first on the command line, then the switches of a product's own
	/// recoverer after the auto switch (ConsoleRecovererPelnerix). Everything is checked before anything runs.
	/// </summary>
	public class ConsoleRecoverer
	{
		#region Switches

		protected const string _Auto = "/auto";
		protected const string _Lh = "/lh";
		protected const string _Lm = "/lm";
		protected const string _Fd = "/fd";
		protected const string _E = "/e";
		protected const string _Ea = "/ea";
		protected const string _Pm = "/pm";
		protected const string _S = "/s";
		protected const string _Items = "/items";
		protected const string _R = "/r";
		protected const string _ItemsCount = "/itemscount";
		protected const string _IndexMode = "/indexmode";
		protected const string _Query = "/query";
		protected const string _PstEncoding = "/pstencoding";
		protected const string _OutDir = "/outdir";
		protected const string _OutputFile = "/outputfile";

		#endregion

		#region Fields

		private const int AttachParentProcess = -1;

		protected string[] _Arguments;
		protected List<string> _FilePaths = new List<string>();
		protected Installation Inst;
		protected LicenseVersion License;
		protected bool PelnerixRecoverer;

		#endregion

		public ConsoleRecoverer(string[] args)
		{
			_Arguments = args;
			Inst = new Installation(Application.ExecutablePath, true);
			License = ProductManager.GetDllLicenseVersion(null);
		}

		[DllImport("kernel32.dll")]
		private static extern bool AttachConsole(int processId);

		public virtual ConsoleResult CheckCmdParams(bool initConsole)
		{
			string[] args = (string[])_Arguments.Clone();
			int offset = 0;
			ConsoleResult res = PrepareParams(ref args, initConsole, ref offset);
			return res != ConsoleResult.OK ? res : ProcessParams(ref args, ref offset);
		}

		/// <summary>
		/// The common part: the console of the caller (initConsole) and the file, which must exist.
		/// </summary>
		protected ConsoleResult PrepareParams(ref string[] args, bool initConsole, ref int offset)
		{
			if (initConsole)
			{
				try
				{
					// A windows program writes to the console it was started from only once attached to it.
					AttachConsole(AttachParentProcess);
				}
				catch (Exception ex)
				{
					Inst.Log(Installation.LogType.info, "[ConsoleRecoverer]No console to attach: " + ex.Message);
				}
			}
			if (args.Length <= offset)
			{
				return ConsoleResult.NoArguments;
			}
			if (!File.Exists(args[offset]))
			{
				Program.ErrorParametr = args[offset];
				return ConsoleResult.FileNotExists;
			}
			_FilePaths.Add(Path.GetFullPath(args[offset]));
			offset++;
			return ConsoleResult.OK;
		}

		/// <summary>
		/// Arguments no product's recoverer took: the first one is reported.
		/// </summary>
		protected ConsoleResult ProcessParams(ref string[] args, ref int offset)
		{
			if (args.Length <= offset)
			{
				return ConsoleResult.BadArgsCount;
			}
			Program.ErrorParametr = args[offset];
			return ConsoleResult.BadParametr;
		}

		/// <summary>
		/// The exit code of the recovery; a product's recoverer runs its own.
		/// </summary>
		public virtual int StartRecover()
		{
			return (int)ConsoleResult.NoRun;
		}
	}
}
