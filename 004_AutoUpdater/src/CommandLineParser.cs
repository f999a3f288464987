/*
 * Parses the updater's command line into static fields that other code reads afterwards: named
 * switches are matched per argument, while the main application's arguments are copied raw from
 * the full command line.
 */
using System;

namespace AutoUpdater
{
    public static class CommandLineParser
    {
        #region Public Interface

        public static string MainModuleName;
        public static string MainModuleLocation;
        public static bool   IgnoreDontRemindAndUpdateDisableFlag;

        public static string MainApplicationArgs;
        public static bool   NoParams;

        public static void ProcessCommandLine(string[] args)
        {
            // NoParams is only ever set here, never cleared.
            if (args.Length == 0)
            {
                NoParams = true;
            }

            // A prefix with no value after it is ignored, and a repeated switch overwrites the
            // earlier one.
            foreach (string arg in args)
            {
                if (arg.StartsWith("/AppName=") && arg.Length > "/AppName=".Length)
                    MainModuleName = arg.Substring("/AppName=".Length);
                else if (arg.StartsWith("/AppLocation=") && arg.Length > "/AppLocation=".Length)
                    MainModuleLocation = arg.Substring("/AppLocation=".Length);
                else if (arg.StartsWith("/idrv"))
                    IgnoreDontRemindAndUpdateDisableFlag = true;
			}

            // Trick to have args properly escaped / quoted.
            if (Environment.CommandLine.Contains("/MainAppArgs="))
            {
                // Everything after the first "/MainAppArgs=" is kept verbatim, quotes included, so
                // later switches become part of it.
                int i = Environment.CommandLine.IndexOf("/MainAppArgs=", StringComparison.Ordinal) + "/MainAppArgs=".Length;
                if (i > 0 && Environment.CommandLine.Length > i)
                    MainApplicationArgs = Environment.CommandLine.Substring(i);
			}
		}

        #endregion
    }
}
