/*
 * Reads the command line, with every "/ug" argument dropped, as a file pattern followed by a
 * target folder, and keeps the outcome in static fields. ParseCommandLine first builds the
 * Installation used for logging and for the product check. It then fills _FileRoot, _FileMask,
 * _TargetDir and the sorted _FilePaths. Each path that returns sets CmdCheckRes to one
 * ConsoleResult, and IsSilentMode becomes true only when that result is OK.
 */
namespace LordaRio.ServiceClasses
{
    using belrara;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using AsyncClient.DataTypes.Full;

    public class UGStartup
    {
        /// <summary>
        /// The mode Program.Main chose from the command line.
        /// </summary>
        public static MainMode RunMode;
        /// <summary>
        /// Settings handed to every injector the program creates.
        /// </summary>
        public static List<InitParam> InitParams = new List<InitParam>();
        /// <summary>
        /// Full paths matched by _FileMask in _FileRoot, appended and then sorted. The list is
        /// filled before the last target check, so it can hold paths even when CmdCheckRes ends as
        /// TARGETDIRDOESNTEXIST.
        /// </summary>
        public static List<string> _FilePaths = new List<string>();
        public static string _FileMask;
        /// <summary>
        /// The pattern's folder, including its trailing separator; when no folder existed it keeps
        /// the last candidate tried.
        /// </summary>
        public static string _FileRoot;
        /// <summary>
        /// The argument after the pattern, stored before its folder is checked, so it may name a
        /// missing folder.
        /// </summary>
        public static string _TargetDir;
        /// <summary>
        /// Arguments equal to this, by exact case-sensitive match, are removed wherever they appear
        /// before parsing.
        /// </summary>
        public static readonly string UGParam = "/ug";
        public static ConsoleResult CmdCheckRes;
        public static bool IsSilentMode;
        /// <summary>
        /// Set in ParseCommandLine from the executable path; it supplies the log and the current
        /// product.
        /// </summary>
        private static Installation Inst;

        public static void ParseCommandLine()
        {
            string executablePath = Application.ExecutablePath;
            // A launcher named with "_ug.exe" is mapped to the plain name, so tool_ug.exe becomes
            // tool.exe and Installation is built from the same path either way.
            if (executablePath.EndsWith("_ug.exe"))
            {
                executablePath = executablePath.Replace("_ug.exe", ".exe");
            }
            Inst = new Installation(executablePath, true);
            Inst.SetLogPath();
            string[] args = Program.ParseCommandLine();
            string commandLine = "";
            // Arguments are joined with no separator, so "a" "b" logs as "ab"; the string is only
            // logged.
            foreach (string arg in args)
            {
                commandLine = commandLine + arg;
            }
            Inst.Log(Installation.LogType.info, "[UGStartup]CMD=" + commandLine);
            List<string> list = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg != UGParam)
                {
                    list.Add(arg);
                }
            }
            args = list.ToArray();
            bool fileRootFound = false;
            bool targetDirFound = false;
            bool hadArguments = false;
            int argumentCount = 0;
            int j;
            // Arguments are read as a file pattern whose folder exists, followed by the target
            // folder. Arguments before the first existing folder are counted in argumentCount and skipped.
            // Anything after the target is ignored.
            for (j = 0; j < args.Length; j++)
            {
                if (fileRootFound)
                {
                    Inst.Log(Installation.LogType.info, "[UGStartup]Target dir=" + args[j]);
                    _TargetDir = args[j];
                    if (!Directory.Exists(_TargetDir))
                    {
                        break;
                    }
                    targetDirFound = true;
                    break;
                }
                hadArguments = true;
                argumentCount++;
                // Each argument is tried as a pattern until one's folder exists; "C:\out" also
                // qualifies, as folder "C:\" with mask "out".
                string path = args[j];
                // For "C:\in\*.pst" the last backslash (or the platform's separator, "/" under
                // Mono) is at 5, giving root "C:\in\" and mask "*.pst". With no separator the
                // index is -1 and the root is empty, which Directory.Exists rejects.
                int separatorIndex = path.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar });
                _FileRoot = path.Substring(0, separatorIndex + 1);
                if (Directory.Exists(_FileRoot))
                {
                    fileRootFound = true;
                    // The mask must be at least three characters after the separator.
                    if (path.Length >= ((separatorIndex + 1) + 3))
                    {
                        _FileMask = path.Substring(separatorIndex + 1);
                    }
                    else
                    {
                        // A short mask ends parsing here with this result, before any target is
                        // read.
                        Inst.Log(Installation.LogType.warning, "[UGStartup]Target di doesnt exist");
                        CmdCheckRes = ConsoleResult.TARGETDIRDOESNTEXIST;
                        return;
                    }
                }
            }
            if (!fileRootFound || !targetDirFound)
            {
                if (fileRootFound && !targetDirFound)
                {
                    // j reaches args.Length only when the pattern was the last argument; a break
                    // on a missing target leaves j smaller.
                    if (j == args.Length)
                    {
                        Inst.Log(Installation.LogType.warning, "[UGStartup]BadArgumentsCount");
                        CmdCheckRes = ConsoleResult.BADRGUMENTSCOUNT;
                    }
                    else
                    {
                        CmdCheckRes = ConsoleResult.TARGETDIRDOESNTEXIST;
                    }
                }
                else if (hadArguments)
                {
                    // No argument had an existing folder: exactly two such arguments give
                    // FILEDIRDOESNTEXIST, and one, three or more give BADRGUMENTSCOUNT.
                    if (argumentCount == 2)
                    {
                        Inst.Log(Installation.LogType.warning, "[UGStartup]File dir not exists");
                        CmdCheckRes = ConsoleResult.FILEDIRDOESNTEXIST;
                    }
                    else
                    {
                        CmdCheckRes = ConsoleResult.BADRGUMENTSCOUNT;
                    }
                }
                else
                {
                    Inst.Log(Installation.LogType.warning, "[UGStartup]No arguments");
                    CmdCheckRes = ConsoleResult.NOARGUMENTS;
                }
            }
            else if (Inst.CurrentProduct.ToLower() == "phr")
            {
                // The product name is compared case-insensitively, so "PHR" also lands here, and
                // only after both paths were found valid.
                CmdCheckRes = ConsoleResult.COMMANDLINENOTSUPPORTED;
            }
            else
            {
                // No file matching the mask gives FILEDIRISEMPTY.
                string[] files = Directory.GetFiles(_FileRoot, _FileMask);
                if (files.Length == 0)
                {
                    Inst.Log(Installation.LogType.warning, "[UGStartup]File dir is empty");
                    CmdCheckRes = ConsoleResult.FILEDIRISEMPTY;
                }
                else
                {
                    foreach (string file in files)
                    {
                        _FilePaths.Add(file);
                    }
                    // Sorting with the default string comparer gives an order independent of how
                    // the file system lists entries.
                    _FilePaths.Sort();
                    if (!Directory.Exists(_TargetDir))
                    {
                        Inst.Log(Installation.LogType.warning, "[UGStartup]Target dir not exists");
                        CmdCheckRes = ConsoleResult.TARGETDIRDOESNTEXIST;
                    }
                    else
                    {
                        Inst.Log(Installation.LogType.info, "[UGStartup]All OK");
                        CmdCheckRes = ConsoleResult.OK;
                        IsSilentMode = true;
                    }
                }
            }
        }
    }
}
