/*
 * Entry point that prepares Windows Forms, parses the command line into CommandLineParser's static
 * fields, then runs UpdateManager and returns its result as the exit code, mapping any exception
 * to the ExceptionInUpdater code.
 */
using System;
using System.Windows.Forms;
using LordaRio.UI.Common;
using UiCommon.src;

namespace AutoUpdater
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            
                CommonUtils.IsDesignMode = false;

				// Parsing happens before UpdateManager is created so the static fields are already
				// filled.
				CommandLineParser.ProcessCommandLine(args);

                var updateManager = new UpdateManager();
                return updateManager.Start();
            }
            catch
            {
                return (int)AutoUpdateCommonResources.UpdaterMode.ExceptionInUpdater;
            }
        }
    }
}
