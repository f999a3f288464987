/*
 * Appends timestamped text lines to a log file. Everything runs under one lock, so concurrent
 * callers never interleave lines or open the file twice. GetWriter opens the file on the first
 * entry and reopens it whenever the computed path changes, so the file follows the current
 * product. Every public method swallows exceptions: logging never throws into its caller, but a
 * failed write is lost without trace.
 */
using System;
using System.IO;
using System.Text;
using LordaRio.UI.Common;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The product log: one file per product in ProductManager.GetLogFolder(). Entries are buffered and
    /// written out by FlushXml, by an error entry, by a caller that asks for it, and at process exit.
    /// </summary>
    public static class Logger
    {
        #region Fields

        private static readonly object _lock = new object();
        private static StreamWriter _writer;
        private static string _logPath;
        /// <summary>
        /// (int)type picks the name, so LogType values must run 0 to 3 in this order. Any other
        /// value throws inside the try, and the entry is dropped.
        /// </summary>
        private static readonly string[] _levelNames = { "Debug", "Info", "Warning", "Error" };

        #endregion

        static Logger()
        {
            // Writes out entries still in the buffer when the process exits normally.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => FlushXml();
        }

        #region Public functions

        public static void Log(LogType type, string message)
        {
            // By default only Error entries are flushed at once.
            Log(type, message, type == LogType.Error);
        }

        /// <param name="flush">True writes the entry to the file at once.</param>
        public static void Log(LogType type, string message, bool flush)
        {
            lock (_lock)
            {
                try
                {
                    StreamWriter writer = GetWriter();
                    // The line holds a millisecond timestamp, the level name in brackets, then the
                    // message.
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, _levelNames[(int)type], message);
                    if (flush)
                        writer.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        public static void WriteInfo(string message)
        {
            Log(LogType.Info, message);
        }

        public static void FlushXml()
        {
            lock (_lock)
            {
                try
                {
                    if (_writer != null)
                        _writer.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Empties the log file.
        /// </summary>
        public static void Clear()
        {
            lock (_lock)
            {
                try
                {
                    // Truncates the file through the shared writer, opening it first if needed.
                    GetWriter().BaseStream.SetLength(0);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        private static StreamWriter GetWriter()
        {
            // The path is recomputed on every call. A null product gives "LordaRio.log".
            string path = Path.Combine(ProductManager.GetLogFolder(), (XmlManager.Product ?? "LordaRio") + ".log");
            if (_writer == null || path != _logPath)
            {
                if (_writer != null)
                    _writer.Dispose();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Append mode keeps earlier runs' lines. FileShare.ReadWrite lets other processes
                // read or write the file while it stays open.
                _writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                _logPath = path;
            }
            return _writer;
        }
    }
}
