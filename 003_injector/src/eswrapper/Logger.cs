/*
 * Appends timestamped lines to a log file whose path is set only by a successful Init; until then,
 * or after a failed Init, WriteLine and WriteError do nothing.
 */
using System;
using System.IO;

namespace injector.eswrapper
{
    /// <summary>
    /// The injector's own log (injector.log in the folder InitLog gives); nothing is written before InitLog.
    /// </summary>
    static class Logger
    {
        private static string _path;
        private static readonly object _lock = new object();

        public static bool Init(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, "injector.log");
                // Touching the file checks that it can be written before _path is set, so any
                // failure leaves logging off and Init returns false.
                File.AppendAllText(path, "");
                _path = path;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void WriteLine(string text)
        {
            if (_path == null)
            {
                return;
            }
            // Serialises appends made from several threads of this process.
            lock (_lock)
            {
                File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
        }

        public static void WriteError(Exception ex)
        {
            WriteLine("[ERROR] " + ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
