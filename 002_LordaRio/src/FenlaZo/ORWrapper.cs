/*
 * Wraps one natively loaded recovery library, chosen from the product id and license version, and
 * turns its named exports into managed calls with plain return codes. InitWrapper loads the
 * library and stores the UI callbacks, and DeInitWrapper shuts it down and frees it. Each other
 * method looks up one export by name through GetProcAddress, binds a delegate to it, and returns a
 * failure value when the handle or export is missing. RunRecover is the main path: it encrypts the
 * file name through protection.dll, pins BreakFlag for cancellation, sets up callbacks and the log
 * path, then calls FileRecover. The remaining helpers copy native string lists, result tables and
 * folder records into managed arrays and lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

namespace FenlaZo
{
    /// <summary>
    /// Unions all methods needed to access Dll.
    /// </summary>
    public class ORWrapper : ORWrapperBase
    {
        #region Fields
        /// <summary>
        /// An empty string means no log file has been chosen yet. RunRecover uses it to pick
        /// between CryptFilename and CryptFilenameWithLog. SetLogPath fills it in, so every
        /// RunRecover after the first one takes the log-aware branch.
        /// </summary>
        private string _logFilePath = "";
        // protection.dll is taken from the program's own folder, whatever the current directory.
        private static readonly string _protectionDllPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "protection.dll");
        /// <summary>
        /// Module handle of the loaded product library; zero means nothing is loaded. Nearly every
        /// method checks it first and returns its own failure value when it is zero.
        /// </summary>
        private IntPtr _hExe = (IntPtr) 0;
        private WriteDiagLog _wdl; // calls in global.cpp routines.
        private SetStatusLabel _ssl;
        private SetProgressBar _spb;
        private RecoveryEnds _recends;
        private SaWriteDiagDeleg _wd; //used for keeping references and not destroy at gc
        private SaStatusBarDeleg _sb;
        private LogCallback _log;
        /// <summary>
        /// Passed to every UI callback and put into log and temp file names, so several wrappers
        /// can run side by side without mixing their output.
        /// </summary>
        public int Id;


        #endregion

        /// <summary>
        /// Search and wraps dll and store local information.
        /// </summary>
        public override bool InitWrapper(string productSid,
                               int productId,
                               int licenseVersion,
                               WriteDiagLog wdl,
                               SetStatusLabel ssl,
                               SetProgressBar spb,
                               RecoveryEnds recend)
        {

            // ProductStringId and LicenseVersion are stored before the load is tried, so they
            // remain set even when this method returns false.
            ProductStringId = productSid;
            LicenseVersion = licenseVersion;
            if (LicenseVersion != 0) // if main or campaign than full version of dll.
            {
                // With productSid "abc" and a nonzero license version, the first try is
                // "abcdf.dll" and the fallback is "abcdll.dll". With version 0, the first try is
                // "abcdd.dll" and the fallback is "abcdemo.dll".
                DllName = productSid + "df.dll";
            }
            else
            {
                DllName = productSid + "dd.dll";
            }
            // Only a bare file name is given, so the system's normal DLL search order decides
            // which file gets loaded.
            _hExe = DllImports.LoadLibrary(DllName);
            if (_hExe == IntPtr.Zero) // try to open demo version or full version.
            {
                if (LicenseVersion != 0)
                {
                    DllName = productSid + "dll.dll";
                }
                else
                {
                    DllName = productSid + "demo.dll";
                }
                _hExe = DllImports.LoadLibrary(DllName);
                if (_hExe == IntPtr.Zero)
                {
                    // On failure, the callbacks and ProductId stay unset and DllName keeps the
                    // fallback name that was tried.
                    return false;
                }
            }

            ProductId = productId;
            _wdl = wdl;
            _ssl = ssl;
            _spb = spb;
            _recends = recend;
            // This message reaches a logger only when the caller came in through an overload that
            // sets _log first.
            Log(DllName + " found. hExe=" + _hExe.ToString());
            return true;
        }

        //override keep compatibility
        public override bool InitWrapper(string productSid,
                               int productId,
                               int licenseVersion,
                               WriteDiagLog wdl,
                               SetStatusLabel ssl,
                               SetProgressBar spb,
                               RecoveryEnds recend,
                               LogCallback log,
                               string logpath)
        {
            // The path is stored before the chain continues. A non-empty value makes RunRecover
            // use CryptFilenameWithLog and this path as the filtered log.
            _logFilePath = logpath;
            return InitWrapper(productSid, productId, licenseVersion, wdl, ssl, spb, recend, log);
        }

        //override keep compatibility
        public override bool InitWrapper(string productSid,
                               int productId,
                               int licenseVersion,
                               WriteDiagLog wdl,
                               SetStatusLabel ssl,
                               SetProgressBar spb,
                               RecoveryEnds recend,
                               LogCallback log)
        {
            // _log is set before the base overload runs, so its "found" message can already be
            // logged.
            _log = log;
            return InitWrapper(productSid, productId, licenseVersion, wdl, ssl, spb, recend);
        }

        /// <summary>
        /// Clearing the callbacks first turns any later native callback into a no-op instead of a
        /// call into released UI objects.
        /// </summary>
        public override void DeInitWrapper()
        {
            // Not necessary to deinit, but It's better do it.
            _wdl = null;
            _ssl = null;
            _spb = null;
            _recends = null;
            // PELNERIX_Shutdown is called before FreeLibrary, because its address is invalid once the
            // module is unloaded. Its exceptions are swallowed so the library is still freed. The
            // export is optional.
            if (_hExe != (IntPtr)0)
            {
                var shutdownPtr = DllImports.GetProcAddress(_hExe, "PELNERIX_Shutdown");
                if (shutdownPtr != IntPtr.Zero)
                {
                    try
                    {
                        var shutdown = Marshal.GetDelegateForFunctionPointer(shutdownPtr, typeof(PelnerixShutdownDeleg)) as PelnerixShutdownDeleg;
                        if (shutdown != null)
                        {
                            shutdown();
                        }
                    }
                    catch 
                    {
                    }
                }
                // Zeroing the handle after FreeLibrary makes every other method take its "not
                // loaded" branch from now on.
                DllImports.FreeLibrary(_hExe);
                _hExe = IntPtr.Zero;
            }
        }

        public override string GetTempFileName(int fileIndex)
        {
            // Builds only a file name, with no directory. For example, fileIndex 3 gives
            // "recovered_file3.tmp".
            return string.Format("recovered_file{0}.tmp", fileIndex);
        }

        /// <summary>
        /// Overriden method
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="tempDir"></param>
        /// <param name="outpath"></param>
        /// <param name="isAnsiEncoding"></param>
        /// <returns></returns>
        public override int RunRecover(string filename, string outpath, string tempDir, bool isAnsiEncoding)
        {
            // Forwards with -1 as fileIndex.
            return RunRecover(filename, outpath, tempDir, -1, isAnsiEncoding);
        }

        /// <summary>
        /// Returns the native FileRecover code on success. It returns -2 when an export is missing
        /// or any exception is caught, and -31 for PathTooLongException. Every exit from the outer
        /// try goes through the finally block, which logs the timing and calls _recends.
        /// </summary>
        public unsafe override int RunRecover(string filename, string outpath, string tempDir, int fileIndex, bool isAnsiEncoding)
        {
            // Both paths go through the ZetaLongPaths long-path prefix check, with 259 as the
            // limit, before any native code sees them.
            filename = ZetaLongPaths.ZlpIOHelper.CheckAddLongPathPrefix(filename, 259);
            outpath = ZetaLongPaths.ZlpIOHelper.CheckAddLongPathPrefix(outpath, 259);
            DateTime st = DateTime.Now;
            try
            {
                // Storing the delegates in fields keeps them reachable for as long as native code
                // may hold the function pointers made from them in DllInitialize.
                _wd = SaWriteDiag;
                _sb = SaStatusBar;
                Log(string.Format("Checking dll handle for {0}", DllName));
                if (_hExe == IntPtr.Zero)
                {
                    Log("Failed to load Dll");
                    return -2;
                }

                Log("Getting NativeFileRecover...hExe = " +_hExe.ToString());
                IntPtr ptrRecover = DllImports.GetProcAddress(_hExe, "FileRecover");
                Log("NativeFileRecover = " + ptrRecover.ToString());
                if (ptrRecover == IntPtr.Zero)
                {
                    Log(WrapperErrors.FileRecoverLoad.ToString() + " Failed to load FileRecover");
                    return -2;
                }
                Log(string.Format("Try to load ptr {0} from {1}", ptrRecover, _hExe));
                var nativeFileRecover = Marshal.GetDelegateForFunctionPointer(ptrRecover, typeof(FileRecoverDeleg)) as FileRecoverDeleg;

                Log("SetBreakFlag");
                IntPtr ptrSetBreakFlag = DllImports.GetProcAddress(_hExe, "SetBreakFlag");
                if (ptrSetBreakFlag == IntPtr.Zero)
                {
                    Log(WrapperErrors.SetBreakFlagLoad.ToString() + " Failed to load SetBreakFlag");
                    return -2;
                }
                var setBreakFlag = Marshal.GetDelegateForFunctionPointer(ptrSetBreakFlag, typeof(SetBreakFlagDeleg)) as SetBreakFlagDeleg;
                // clear break flag
                BreakFlag = false;

                // Timing restarts here, so the logged recovery time covers encryption,
                // initialization and the native call, not the export lookups.
                st = DateTime.Now;
                //Prepare log name
                SetUsingExternalStrings();
                byte[] cFilename;
                // The signature starts as null, and CryptFilename or CryptFilenameWithLog fills it
                // through its ref parameter.
                byte[] sign = null;
                int retCode;
                if (_logFilePath == "")
                {
                    cFilename = CryptFilename(filename, ref sign, LicenseVersion, ProductStringId);
                }
                else
                {
                    // For example, if _logFilePath is "C:\logs\run.log" and the product id is
                    // "abc", the protection log is "C:\logs\protectlog.abc.log".
                    string path = ZetaLongPaths.ZlpPathHelper.GetDirectoryName(_logFilePath) +
                                  string.Format("\\protectlog.{0}.log", this.ProductStringId);
                    cFilename = CryptFilenameWithLog(filename, ref sign, LicenseVersion, path);
                }
                try
                {
                    // BreakFlag is pinned, so its address stays fixed for the whole block, which
                    // includes the FileRecover call. Setting BreakFlag during recovery is
                    // therefore seen through the pointer that the library holds.
                    fixed (bool* cancelPtr = &BreakFlag)
                    {
                        #region Prepare FileRecover
                        // Prepare FileRecoverCancel
                        // Pointer to break flag
                        setBreakFlag(cancelPtr);

                        // For outpath "C:\out", product "abc" and Id 2, the log name is
                        // "C:\out\abc.net.2.log". An explicit _logFilePath replaces it.
                        string filteredSuffix = string.Format("\\{0}.net.{1}.log", ProductStringId, Id);
                        string filteredLogFileName = outpath + filteredSuffix;
                        if(_logFilePath!="")
                            filteredLogFileName = _logFilePath;
                        // end of pre-recovery initializations

                        PreFileRecoverEvents(filteredLogFileName, tempDir, _wd, _sb);
                        #endregion

                        Log(string.Format("{1} Starting recover of {0}", filename, DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                        // Any exception from setBreakFlag through this call is caught just below
                        // and becomes -2, so the outer catches only see failures from the earlier
                        // steps.
                        retCode = nativeFileRecover(cFilename, outpath, sign, isAnsiEncoding);
                    }
                }
                catch (Exception e)
                {
                    Log(WrapperErrors.ExceptionNearFr.ToString() + string.Format(" Catched Exception near FileRecover: {0}", e.Message));
                    return -2;
                }
                return retCode;
            }
            catch (DllNotFoundException e)
            {
                Log(string.Format("Failed to load dll: {0}", e.Message));
                return -2;
            }
            catch (System.IO.PathTooLongException)
            {
                Log(string.Format("{0} \\n raised PathTooLongException", filename));
                return -31;
            }
            catch (Exception e)
            {
                Log(WrapperErrors.ExceptionGeneral.ToString() + string.Format(" Catched Exception: {0}", e.Message));
                return -2;
            }
            finally
            {
                Log(string.Format("Recends at {0}", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                TimeSpan tmspan = DateTime.Now - st;
                Log(string.Format("File recovery time {0}", tmspan));

                // _recends runs on every exit, including the early -2 returns, so the listener is
                // told this Id has finished whatever the result.
                if (_recends != null) _recends(Id);
            }
        }

        /// <summary>
        /// This method is local copy of ProtectionCrypt.CryptFilename
        /// </summary>
        private byte[] CryptFilename(string file, ref byte[] signature, int licenseVersion, string productStringId)
        {
            // The file is checked before LoadFrom, so a missing protection.dll becomes a
            // FileNotFoundException with the localized message.
            if (!System.IO.File.Exists(_protectionDllPath))
                throw new System.IO.FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll"));

            // protection.dll is taken from the program's folder and loaded on each
            // call. If it is missing, FileNotFoundException is thrown, and RunRecover maps that to
            // -2.
            var asm = Assembly.LoadFrom(_protectionDllPath);
            var type = asm.GetType("LordaRio.Protection.ProtectionCrypt");
            if (type == null)
                throw new TypeLoadException("The type ProtectionCrypt was not found.");
            // Looked up by name only; the method is invoked with a null target, so it must be
            // static.
            var method = type.GetMethod("CryptFilename");
            if (method == null)
                throw new MissingMethodException("CryptFilename method was not found.");
            object[] args = { file, signature, licenseVersion, productStringId };
            var result = (byte[])method.Invoke(null, args);
            // MethodInfo.Invoke writes ref parameters back into the args array, so the signature
            // produced by the protection code is read from slot 1.
            signature = (byte[])args[1];
            return result;
        }

        /// <summary>
        /// This method is local copy of ProtectionCrypt.CryptFilenameWithLog
        /// </summary>
        private byte[] CryptFilenameWithLog(string file, ref byte[] signature, int licenseVersion, string wLogName)
        {
            if (!System.IO.File.Exists(_protectionDllPath))
                throw new System.IO.FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll"));

            var asm = Assembly.LoadFrom(_protectionDllPath);
            var type = asm.GetType("LordaRio.Protection.ProtectionCrypt");
            if (type == null)
                throw new TypeLoadException("The type ProtectionCrypt was not found.");
            var method = type.GetMethod("CryptFilenameWithLog");
            if (method == null)
                throw new MissingMethodException("CryptFilenameWithLog method was not found.");
            object[] args = { file, signature, licenseVersion, wLogName };
            var result = (byte[])method.Invoke(null, args);
            signature = (byte[])args[1];
            return result;
        }

        /// <summary>
        /// This method is local copy of ProtectionCrypt.GetProtectionLogPath
        /// </summary>
        public override string GetProtectionLogPath()
        {
            if (!System.IO.File.Exists(_protectionDllPath))
                throw new System.IO.FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll"));

            var asm = Assembly.LoadFrom(_protectionDllPath);
            var type = asm.GetType("LordaRio.Protection.ProtectionCrypt");
            if (type == null)
                throw new TypeLoadException("The type ProtectionCrypt was not found.");
            var method = type.GetMethod("GetProtectionLogPath");
            if (method == null)
                throw new MissingMethodException("GetProtectionLogPath method was not found.");
            object[] args = { };
            return (string)method.Invoke(null, args);
        }

        /// <summary>
        /// DllInitialize runs before SetLogPath, so the temp directory and callbacks are in place
        /// first. SetLogPath also overwrites _logFilePath with logName.
        /// </summary>
        private void PreFileRecoverEvents(string logName, string tempDir,
                                          SaWriteDiagDeleg wd, SaStatusBarDeleg sb)
        {

            DllInitialize(tempDir, sb, wd);
            SetLogPath(logName);
        }

        #region Wrapper methods and classes

        /// <summary>
        /// No calling convention attribute, so the platform default applies, and the path is passed
        /// as a UTF-16 pointer.
        /// </summary>
        private delegate void SetLogPathDeleg([MarshalAs(UnmanagedType.LPWStr)]string logPath);

        /// <summary>
        /// Delegate that contains compablity with Common DLL
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void SaStatusBarDeleg(string text, int perc);

        /// <summary>
        /// Delegate that contains compablity with Common DLL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void SaWriteDiagDeleg(string text);

        /// <summary>
        /// Delegate that contains compablity with Common DLL.
        /// </summary>
        private unsafe delegate void SetBreakFlagDeleg(bool* pBreakFlag);

        /// <summary>
        /// Pass a list of mailboxes to PELNERIX.
        /// </summary>
        /// <param name="mailboxes">List of mailboxes.</param>
        public override int PelnerixSetMaiboxes(IEnumerable<string> mailboxes)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "SetMailboxes");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }
            var set = Marshal.GetDelegateForFunctionPointer(ptr, typeof(PelnerixSetMailboxesDeleg)) as PelnerixSetMailboxesDeleg;
            // The mailbox names become one UTF-16 block of zero-terminated strings followed by an
            // extra empty string.
            var data = ConvertStringEnumerableToStream(mailboxes);
            return set(data);
        }


        /// <summary>
        /// Fill out a list with PELNERIX GetMailboxes result.
        /// </summary>
        /// <param name="file">A file name.</param>
        /// <param name="mailboxes">A list of mailboxes.</param>
        public unsafe override int PelnerixGetMailboxes(string file, ref List<string> mailboxes, string logfile)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "GetMailboxes");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }
            var get = Marshal.GetDelegateForFunctionPointer(ptr, typeof(PelnerixGetMaiboxesDeleg)) as PelnerixGetMaiboxesDeleg;
            IntPtr stringStreamPtr = new IntPtr(0);
            System.Text.UnicodeEncoding wenc = new UnicodeEncoding();
            // Filename in dll is wide string, so it must be converted to wide.
            file += "\0\0"; // Add ending zeroes for wide string
            byte[] mbFilename = wenc.GetBytes(file);
            logfile += "\0\0";
            IntPtr ptrSetBreakFlag = DllImports.GetProcAddress(_hExe, "SetBreakFlag");
            if (ptrSetBreakFlag == IntPtr.Zero)
            {
                Log(WrapperErrors.SetBreakFlagLoad.ToString() + " Failed to load SetBreakFlag");
                return -1;
            }
            var setBreakFlag = Marshal.GetDelegateForFunctionPointer(ptrSetBreakFlag, typeof(SetBreakFlagDeleg)) as SetBreakFlagDeleg;

            // clear break flag
            BreakFlag = false;
            int getMailResult;
            // Pinning covers the GetMailboxes call only, the same way RunRecover pins BreakFlag
            // for FileRecover.
            fixed (bool* cancelPtr = &BreakFlag)
            {
                // Pointer to break flag
                setBreakFlag(cancelPtr);
                getMailResult = get(mbFilename, ref stringStreamPtr, logfile);
            }
            if (stringStreamPtr != IntPtr.Zero)
            {
                // The returned block is a run of UTF-16 strings that ends with an empty one.
                mailboxes = ConvertStringStreamToList(stringStreamPtr);
            }
            return getMailResult;
        }

        /// <summary>
        /// The four ints are both input and output. sMsgClassList is replaced only when native code
        /// returns a non-null list, and -1 means the library or export is missing.
        /// </summary>
        public override int PelnerixGetOptions(ref int dwForceUseBerkeleyDb, ref int dwDisableLlRec, ref int dwDisableSpaceCheck, ref int dwDefaultMsgClassNum, ref List<string> sMsgClassList)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }

            var ptr = DllImports.GetProcAddress(_hExe, "GetOptions");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }

            var get = Marshal.GetDelegateForFunctionPointer(ptr, typeof(PelnerixGetOptionsDeleg)) as PelnerixGetOptionsDeleg;
            IntPtr stringArrPtr = new IntPtr(0);
            int retCode = get(ref dwForceUseBerkeleyDb, ref dwDisableLlRec, ref dwDisableSpaceCheck, ref dwDefaultMsgClassNum, ref stringArrPtr);
            if (stringArrPtr != IntPtr.Zero)
            {
                // The list is a null-terminated array of pointers to UTF-16 strings.
                sMsgClassList = ConvertStringArrayToList(stringArrPtr);
            }

            return retCode;
        }

        /// <summary>
        /// Returns -1 when the library or SetOptions export is missing; otherwise it returns the
        /// native result.
        /// </summary>
        public override int PelnerixSetOptions(int dwForceUseBerkeleyDb, int dwDisableLlRec, int dwDisableSpaceCheck, string sDefaultMsgClass)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "SetOptions");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }
            var set = Marshal.GetDelegateForFunctionPointer(ptr, typeof(PelnerixSetOptionsDeleg)) as PelnerixSetOptionsDeleg;
            // A null sDefaultMsgClass still works here, because null plus "\0\0" in C# is "\0\0",
            // which encodes to four zero bytes.
            sDefaultMsgClass += "\0\0";
            var sdefBytes = new System.Text.UnicodeEncoding().GetBytes(sDefaultMsgClass);
            return set(dwForceUseBerkeleyDb, dwDisableLlRec, dwDisableSpaceCheck, sdefBytes);
        }

        /// <summary>
        /// Control flag PELNERIX.
        /// </summary>
        /// <returns>true if could be used.</returns>
        public override bool OlrCanUseOle()
        {
            if (_hExe == IntPtr.Zero)
            {
                return false;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "CanUseOle");
            if (ptr == IntPtr.Zero)
            {
                return false;
            }
            var isOk = Marshal.GetDelegateForFunctionPointer(ptr, typeof(CanUseOleDeleg)) as CanUseOleDeleg;
            if (isOk == null)
            {
                return false;
            }
            // The delegate's bool return uses default marshalling, which reads a 4-byte Win32
            // BOOL.
            return isOk();
        }

        /// <summary>
        /// Fill out a list with OLR results.
        /// </summary>
        /// <param name="filename">A mailbox name.</param>
        /// <param name="folders">A list of folders.</param>
        public override bool OlrGetFolders(string filename, ref List<PstFolder> folders)
        {
            if (_hExe == IntPtr.Zero)
            {
                return false;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "GetFolders");
            if (ptr == IntPtr.Zero)
            {
                return false;
            }
            var get = Marshal.GetDelegateForFunctionPointer(ptr, typeof(OlrGetFoldersDeleg)) as OlrGetFoldersDeleg;
            if (get == null)
            {
                return false;
            }
            IntPtr rawFolderPtr = new IntPtr(0);
            // For product "abc" and Id 2, the folder log is "abc.net.2.gf.log" in the user's temp
            // directory.
            string logName = string.Format("{0}.net.{1}.gf.log", ProductStringId, Id);
            logName = ZetaLongPaths.ZlpPathHelper.Combine(System.IO.Path.GetTempPath(), logName);
            int ret = get(filename, ref rawFolderPtr, logName);
            if (ret != 0)
            {
                return false;
            }
            folders = GetListOfFoldersFromRaw(rawFolderPtr);
            return true;
        }

        /// <summary>
        /// Set OLR worker variable. Choose items for healing.
        /// </summary>
        /// <param name="folderIds">List of ID of chosen folder items .</param>
        public override bool OlrSetFolders(List<int> folderIds)
        {
            if (_hExe == IntPtr.Zero)
            {
                return false;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "SetFolders");
            if (ptr == IntPtr.Zero)
            {
                return false;
            }
            var set = Marshal.GetDelegateForFunctionPointer(ptr, typeof(OlrSetFoldersDeleg)) as OlrSetFoldersDeleg;
            if (set == null)
            {
                return false;
            }
            // The array is one longer than the list and ends with 0. For example, ids [5, 7] are
            // sent as [5, 7, 0], and 0 marks the end for native code.
            int[] folders = new int[folderIds.Count + 1];
            folderIds.CopyTo(folders);
            folders[folderIds.Count] = 0;
            var iret = set(folders);
            if (iret != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set OLR worker options.
        /// </summary>
        /// <param name="maxEntriesForTc">Maximum materials for recovering</param>
        /// <param name="maxMessagesPerFolder">Maximum messages per folder</param>
        public override int OlrSetOptions(int maxEntriesForTc, int maxMessagesPerFolder)
        {
            if (_hExe == IntPtr.Zero)
            {
                return 0;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "OLRSetOptions");
            if (ptr == IntPtr.Zero)
            {
                return 0;
            }
            var set = Marshal.GetDelegateForFunctionPointer(ptr, typeof(OlrSetOptionsDeleg)) as OlrSetOptionsDeleg;
            if (set == null)
            {
                return 0;
            }
            try
            {
                set(maxEntriesForTc, maxMessagesPerFolder);
            }
            catch
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Return recovery resuts
        /// </summary>
        public override bool GetRecoveryReport(ref RecoveryResults rResults)
        {
            if (_hExe != IntPtr.Zero)
            {
                // First check if RecoveryResults exists, if not try RecoveryAlResults, then RecoveryReport
                IntPtr recRep = DllImports.GetProcAddress(_hExe, "RecoveryResults");
                if (recRep != IntPtr.Zero)
                {
                    RecoveryResultsDeleg nRecRepRes =
                        Marshal.GetDelegateForFunctionPointer(recRep, typeof(RecoveryResultsDeleg)) as
                        RecoveryResultsDeleg;
                    if (nRecRepRes == null)
                    {
                        return false;
                    }
                    IntPtr pnames;
                    IntPtr pvalues;
                    IntPtr prating;
                    IntPtr pdesc;
                    // All four pointers share one layout, which ConvertCStringArray decodes with
                    // its own count each. This branch does not merge rows through RefineResults.
                    if (nRecRepRes(out pnames, out pvalues, out prating, out pdesc) != 0)
                        return false;
                    rResults = new RecoveryResults
                    {
                        ArrNames = ConvertCStringArray(pnames),
                        ArrValues = ConvertCStringArray(pvalues),
                        ArrRating = ConvertCStringArray(prating),
                        ArrDesc = ConvertCStringArray(pdesc)
                    };
                    return true;
                }
                recRep = DllImports.GetProcAddress(_hExe, "RecoveryAlResults");
                if (recRep != IntPtr.Zero)
                {
                    RecoveryAlResultsDeleg nRecRepRes =
                        Marshal.GetDelegateForFunctionPointer(recRep, typeof(RecoveryAlResultsDeleg)) as
                        RecoveryAlResultsDeleg;
                    if (nRecRepRes == null)
                    {
                        return false;
                    }
                    IntPtr pnames;
                    IntPtr pvalues;
                    IntPtr prating;
                    IntPtr pdesc;
                    if (nRecRepRes(out pnames, out pvalues, out prating, out pdesc) != 0)
                        return false;
                    // cnt 0 makes the names array count itself up to its null entry. That count
                    // then bounds the three fixed-slot arrays read by ConvertCharArray.
                    var name = ConvertCharStreamArray(pnames, 0);
                    rResults = new RecoveryResults
                    {
                        ArrNames = name,
                        ArrValues = ConvertCharArray(pvalues, name.Length),
                        ArrRating = ConvertCharArray(prating, name.Length),
                        ArrDesc = ConvertCharArray(pdesc, name.Length)
                    };
                    // Merges continuation rows, whose name is " ", into the row before them.
                    rResults = RefineResults(rResults);
                    return true;
                }
                recRep = DllImports.GetProcAddress(_hExe, "RecoveryReport");
                if (recRep != IntPtr.Zero)
                {
                    RecoveryReportDeleg nRecRepRes =
                                            Marshal.GetDelegateForFunctionPointer(recRep, typeof(RecoveryReportDeleg)) as
                                            RecoveryReportDeleg;
                    if (nRecRepRes == null)
                    {
                        return false;
                    }
                    IntPtr pnames;
                    IntPtr pvalues;
                    IntPtr prating;
                    IntPtr pdesc;
                    if (nRecRepRes(out pnames, out pvalues, out prating, out pdesc) != 0)
                        return false;
                    // Same as the previous branch, except that values, ratings and descriptions
                    // are also arrays of string pointers, read for exactly as many entries as
                    // there are names.
                    var name = ConvertCharStreamArray(pnames, 0);
                    rResults = new RecoveryResults
                    {
                        ArrNames = name,
                        ArrValues = ConvertCharStreamArray(pvalues, name.Length),
                        ArrRating = ConvertCharStreamArray(prating, name.Length),
                        ArrDesc = ConvertCharStreamArray(pdesc, name.Length)
                    };
                    rResults = RefineResults(rResults);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// delegate for NativeRecoveryResults
        /// </summary>
        private delegate int RecoveryResultsDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);

        /// <summary>
        /// delegate for NativeRecoveryAlResults
        /// </summary>
        private delegate int RecoveryAlResultsDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);

        /// <summary>
        /// delegate for NativeRecoveryReport
        /// </summary>
        private delegate int RecoveryReportDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);

        /// <summary>
        /// Get Dll Version.
        /// </summary>
        /// <returns>int value version. 0 version is not stable</returns>
        public override bool GetDllVersion(out int version, string dllName)
        {
            var loadedLib = IntPtr.Zero;
            var retValue = true;
            version = 0;
            try
            {
                // For example, "abcdf" becomes "abcdf.dll", while "abcdf.dll" is left as it is.
                if (!dllName.EndsWith(".dll"))
                {
                    dllName += ".dll";
                }
                Log("Loading " + dllName);
                loadedLib = DllImports.LoadLibrary(dllName);
                Log(dllName + " loaded. thExe=" + loadedLib.ToString());
                var ptr = DllImports.GetProcAddress(loadedLib, "GetDllVersion");
                if (ptr == IntPtr.Zero)
                {
                    return false;
                }
                // If binding fails and getver is null, the call throws, the general catch handles
                // it, and the method returns false.
                var getver = Marshal.GetDelegateForFunctionPointer(ptr, typeof(GetDllVersionDeleg)) as GetDllVersionDeleg;
                version = getver();
            }
            catch (DllNotFoundException)
            {
                Log("[ERROR] Dll not found");
                retValue = false;
            }
            catch (Exception e)
            {
                Log("[ERROR] GetDllVersioin: " + e.Message);
                retValue = false;
            }
            finally
            {
                DllImports.FreeLibrary(loadedLib);
            }
            return retValue;
        }

        /// <summary>
        /// Get Trial Information
        /// </summary>
        public override int GetLicenseLimit(string filename, ref string reason)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "GetLicenseLimit");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }
            var getver = Marshal.GetDelegateForFunctionPointer(ptr, typeof(GetLicenseLimitDeleg)) as GetLicenseLimitDeleg;
            if (getver == null)
            {
                return -1;
            }
            // 512 bytes hold 256 UTF-16 chars. The buffer starts zeroed, so whatever the native
            // side leaves unwritten is trimmed away as zeros.
            byte[] reasonPath = new byte[512];
            var result = getver(filename, reasonPath);
            var reasontmp = new UnicodeEncoding().GetString(reasonPath);
            reason = reasontmp.TrimEnd('\0');
            return result;
        }

        /// <summary>
        /// Initialize the dll with temp directory and callbacks
        /// </summary>
        private int DllInitialize(string tempDir, SaStatusBarDeleg sb, SaWriteDiagDeleg wd)
        {
            if (_hExe == IntPtr.Zero)
            {
                return -1;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "DllInitialize");
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }
            var init = Marshal.GetDelegateForFunctionPointer(ptr, typeof(DllInitializeDeleg)) as DllInitializeDeleg;
            if (init == null)
            {
                throw new Exception("Method DllInitialize was not found in dll");
            }
            // The delegate signature takes the diag callback before the status callback, so wd and
            // sb are passed here in the opposite order to this method's parameters.
            return init(tempDir, wd, sb);
        }

        /// <summary>
        /// Returns null when the library, export or delegate is missing.
        /// </summary>
        public override string GetSupportedExtensions()
        {
            // Get supported extentions from DLL
            if (_hExe == IntPtr.Zero)
            {
                return null;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "GetSupportedExtensions");
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            var getext = Marshal.GetDelegateForFunctionPointer(ptr, typeof(GetSupportedExtensionsDeleg)) as GetSupportedExtensionsDeleg;
            if (getext == null)
            {
                return null;
            }
            // The extensions buffer is 128 bytes, which holds 64 UTF-16 chars, and the whole
            // buffer is decoded; trailing zero chars are trimmed.
            byte[] results = new byte[128];
            getext(results);
            return Encoding.Unicode.GetString(results).TrimEnd('\0');
        }

        /// <summary>
        /// The buffer is passed as a raw pointer that native code fills in place.
        /// </summary>
        private delegate void GetSupportedExtensionsDeleg(
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] exts
            );

        /// <summary>
        /// Returns 0 when the library, export or delegate is missing; otherwise it returns the
        /// native result.
        /// </summary>
        public override int CheckCommandLineParams(ref uint pBitmask, ParamInfo[] paramInfos, int paramCnt)
        {
            if (_hExe == IntPtr.Zero)
            {
                return 0;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "CheckCommandLineParams");
            if (ptr == IntPtr.Zero)
            {
                return 0;
            }
            var check = Marshal.GetDelegateForFunctionPointer(ptr, typeof(CheckcommandLineParamsDeleg)) as CheckcommandLineParamsDeleg;
            if (check == null)
            {
                return 0;
            }
            // The size is taken from paramInfos[0], so an empty array throws
            // IndexOutOfRangeException before anything is allocated.
            IntPtr allocatedData = Marshal.AllocHGlobal(Marshal.SizeOf(paramInfos[0]) * paramInfos.Length);
            long ptrAsLAddr = allocatedData.ToInt64();
            for (int i = 0; i < paramInfos.Length; ++i)
            {
                IntPtr structPtr = new IntPtr(ptrAsLAddr);
                // Each struct is copied into its own slot of the one unmanaged block, one
                // Marshal.SizeOf apart. false is passed because the fresh memory holds nothing to
                // free.
                Marshal.StructureToPtr(paramInfos[i], structPtr, false);
                ptrAsLAddr += Marshal.SizeOf(typeof(ParamInfo));
            }
            // paramCnt is passed as given and is not checked against paramInfos.Length.
            int result = check(ref pBitmask, allocatedData, paramCnt);
            // The block is freed right after the call, so it is valid only while the native check
            // runs.
            Marshal.FreeHGlobal(allocatedData);
            return result;

        }

        /// <summary>
        /// Set full name of log file
        /// </summary>
        /// <param name="logPath">full path and name of log file</param>
        public override int SetLogPath(string logPath)
        {
            if (_hExe == IntPtr.Zero)
            {
                throw new DllNotFoundException("Product DLL not found");
            }

            var prt = DllImports.GetProcAddress(_hExe, "SetLogPath");
            if (prt == IntPtr.Zero)
            {
                return -1;
            }

            var setLogPath = Marshal.GetDelegateForFunctionPointer(prt, typeof(SetLogPathDeleg)) as SetLogPathDeleg;
            if (setLogPath == null)
            {
                throw new Exception("Method SetLogPath was not found in dll");
            }
            setLogPath(logPath);
            // _logFilePath changes only after the native call returns. From then on, RunRecover
            // uses CryptFilenameWithLog and this file as its filtered log.
            _logFilePath = logPath;
            return 1;
        }

        /// <summary>
        /// Throws when no library is loaded and returns -1 when the export or delegate is missing.
        /// helpStr goes out and comes back as a UTF-16 string.
        /// </summary>
        public override int GetDllCommandLineHelp(ref string helpStr)
        {
            if (_hExe == IntPtr.Zero)
            {
                throw new DllNotFoundException("Product DLL not found");
            }

            var prt = DllImports.GetProcAddress(_hExe, "GetCommandLineHelp");
            if (prt == IntPtr.Zero)
            {
                return -1;
            }

            var getCMDHelp = Marshal.GetDelegateForFunctionPointer(prt, typeof(GetCommandLineHelpDeleg)) as GetCommandLineHelpDeleg;
            if (getCMDHelp == null)
            {
                return -1;
            }
            return getCMDHelp(ref helpStr);
        }

        /// <summary>
        /// Set Product Identifier for ORwrapper.
        /// </summary>
        public override void SetProductSid(string psid)
        {
            // Only the stored id changes; DllName and the loaded library stay the same. Later log
            // names and crypt calls use the new id.
            ProductStringId = psid;
        }

        /// <summary>
        /// Delete empty string in list.
        /// </summary>
        /// <param name="rResults"></param>
        /// <returns></returns>
        private RecoveryResults RefineResults(RecoveryResults rResults)
        {
            // Example: names ["A"," ","B"] and values ["1","2","3"] count 2 and give names
            // ["A","B"] and values ["12","3"]. With a leading " ", the extra 1 counts the row that
            // the loop skips.
            int cnt = (rResults.ArrNames.Length > 0 && rResults.ArrNames[0] == " ") ? 1 : 0;
            foreach (string name in rResults.ArrNames)
            {
                if (name != " ")
                    cnt++;
            }
            var refResult = new RecoveryResults
            {
                ArrDesc = new string[cnt],
                ArrNames = new string[cnt],
                ArrRating = new string[cnt],
                ArrValues = new string[cnt]
            };
            int j = 0;
            for (int i = 0; i < rResults.ArrNames.Length; i++)
            {
                // A continuation at index 0 has no previous row, so it is kept as an ordinary row.
                // It is counted in cnt, from which all four arrays are sized.
                if (rResults.ArrNames[i] == " " && i > 0)
                {
                    // Only the value is merged; the continuation row's rating and description are
                    // dropped.
                    refResult.ArrValues[j - 1] += rResults.ArrValues[i];
                }
                else
                {
                    refResult.ArrDesc[j] = rResults.ArrDesc[i];
                    refResult.ArrNames[j] = rResults.ArrNames[i];
                    refResult.ArrRating[j] = rResults.ArrRating[i];
                    refResult.ArrValues[j] = rResults.ArrValues[i];
                    j++;
                }
            }
            return refResult;
        }

        /// <summary>
        /// Write information about recovery result to DiagnosticWindow
        /// </summary>
        private void WriteResultCode(int res)
        {
            string strOut;
            switch (res)
            {
                case -2:
                    strOut = "Internal error\n";
                    break;
                case -1000:
                    strOut = "User canceled\n";
                    break;
                case 0:
                    strOut = "Recovery successful\n";
                    break;
                default:
                    strOut = string.Format("Return code: {0}\n", res);
                    break;
            }
            // The extra newline means each message ends with two line breaks in the diagnostic
            // window.
            if (_wdl != null)
                _wdl(strOut + "\n", Id);
        }

        /// <summary>
        /// Write diagnostic window
        /// </summary>
        /// <param name="text"></param>
        private void SaWriteDiag(string text)
        {
            if (_wdl != null)
            {
                _wdl(string.Format("{0}\n", text), Id);
            }
        }

        /// <summary>
        /// Write Status Bar
        /// </summary>
        private void SaStatusBar(string text, int perc)
        {
            // The label is updated for any percent value. The progress bar is updated only for 0
            // to 100, so -1 changes the text and leaves the bar alone.
            if (_ssl != null)
            {
                _ssl(text, Id);
            }
            if (perc < 0 || perc > 100) return;
            if (_spb != null)
                _spb(perc, Id);
        }

        /// <summary>
        /// Example: ["a","b"] gives bytes 61 00 00 00 62 00 00 00 00 00. Each string ends with a
        /// wide zero, and the whole list ends with one more. An empty input gives just 00 00.
        /// </summary>
        private byte[] ConvertStringEnumerableToStream(IEnumerable<string> strings)
        {
            List<byte> stream = new List<byte>();
            UnicodeEncoding enc = new UnicodeEncoding();
            foreach (string str in strings)
            {
                stream.AddRange(enc.GetBytes(str));
                stream.Add(0);
                stream.Add(0);
            }
            //ending zero
            stream.Add(0);
            stream.Add(0);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads pointer entries 4 bytes apart until a null entry and decodes each as UTF-16.
        /// </summary>
        private List<string> ConvertStringArrayToList(IntPtr stringArr)
        {
            var arr = new List<string>();
            IntPtr pfirst = stringArr;
            IntPtr str = (IntPtr)Marshal.PtrToStructure(pfirst, typeof(IntPtr));
            while (str != IntPtr.Zero)
            {
                arr.Add(GetStringFromPtr(str));
                pfirst = new IntPtr(pfirst.ToInt32() + sizeof(int));
                str = (IntPtr)Marshal.PtrToStructure(pfirst, typeof(IntPtr));
            }
            return arr;
        }

        /// <summary>
        /// Strings are stored back to back, and an empty string, meaning a first char of zero, ends
        /// the list. For "ab\0cd\0\0", the steps are 2*2+2 = 6 bytes, then again, and the result is
        /// ["ab","cd"].
        /// </summary>
        private List<string> ConvertStringStreamToList(IntPtr stringStream)
        {

            var arr = new List<string>();
            IntPtr pfirst = stringStream;
            short head = (short)Marshal.PtrToStructure(pfirst, typeof(short));
            while (head != 0)
            {
                var str = GetStringFromPtr(pfirst);
                arr.Add(str);
                pfirst = new IntPtr(pfirst.ToInt32() + str.Length * 2 + 2); //2 bytes on char + 2 bytes ending.
                head = (short)Marshal.PtrToStructure(pfirst, typeof(short));
            }
            return arr;
        }

        /// <summary>
        /// A null pointer gives an empty string instead of null, so callers can use the result as
        /// it is.
        /// </summary>
        private string GetStringFromPtr(IntPtr stringPtr)
        {
            var str = "";
            if (stringPtr == IntPtr.Zero)
            {
                return str;
            }
            str = Marshal.PtrToStringUni(stringPtr);
            return str;
        }

        /// <summary>
        /// Convert memory result from FileRecoveryResult to a List
        /// </summary>
        /// <param name="pNames"></param>
        /// <returns></returns>
        private string[] ConvertCStringArray(IntPtr pNames)
        {
            try
            {
                //Get pointer of array in the second part of structure
                var pData = new IntPtr(pNames.ToInt32() + sizeof(int));
                //Get count of arrays from the third part of structure
                var res = (int)Marshal.PtrToStructure(new IntPtr(pNames.ToInt32() + sizeof(int) + sizeof(int)), typeof(int));
                //Get Array of strings.
                var strArr = (IntPtr)Marshal.PtrToStructure(pData, typeof(IntPtr));
                var retarr = new string[res];
                for (int i = 0; i < res; i++)
                {
                    var s = (IntPtr)Marshal.PtrToStructure(new IntPtr(strArr.ToInt32() + i * sizeof(int)), typeof(IntPtr));
                    retarr[i] = Marshal.PtrToStringAnsi(s);
                }
                return retarr;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing until a log callback has been set through an InitWrapper overload.
        /// </summary>
        private void Log(string text)
        {
            if (_log != null)
                _log(text);
        }

        /// <summary>
        /// Convert two zero ended strings into string[]. Wide char.
        /// </summary>
        /// <param name="arrPtr">Pointer to string/s.</param>
        /// <param name="cnt">Count of strings. If it's 0 than function will count it.</param>
        /// <returns>Array of strings.</returns>
        private string[] ConvertCharArray(IntPtr arrPtr, int cnt)
        {
            var arrS = new List<string>();
            IntPtr pfirst = arrPtr;
            byte head = (byte)Marshal.PtrToStructure(pfirst, typeof(byte));
            if (cnt == 0)
            {
                while (head != 0)
                {
                    var str = GetStringFromPtr(pfirst);
                    arrS.Add(str);
                    pfirst = new IntPtr(pfirst.ToInt32() + 255);
                    head = (byte)Marshal.PtrToStructure(pfirst, typeof(byte));
                }
            }
            else
            {
                for (int i = 0; i < cnt; i++)
                {
                    var str = GetStringFromPtr(pfirst);
                    arrS.Add(str);
                    pfirst = new IntPtr(pfirst.ToInt32() + 255);
                    head = (byte)Marshal.PtrToStructure(pfirst, typeof(byte));
                }
            }
            return arrS.ToArray();
        }

        /// <summary>
        /// Convert memery from NativeFileRecoveryResut to c# array.
        /// </summary>
        /// <param name="arrPtr"></param>
        /// <returns></returns>
        private string[] ConvertCharStreamArray(IntPtr arrPtr, int cnt)
        {
            var arrS = new List<string>();
            IntPtr pfirst = arrPtr;
            IntPtr head = (IntPtr)Marshal.PtrToStructure(pfirst, typeof(IntPtr));
            if (cnt == 0)
            {
                while (head != IntPtr.Zero)
                {
                    var str = GetStringFromPtr(head);
                    arrS.Add(str);
                    pfirst = new IntPtr(pfirst.ToInt32() + sizeof(int));
                    head = (IntPtr)Marshal.PtrToStructure(pfirst, typeof(IntPtr));
                }
            }
            else
            {
                for (int i = 0; i < cnt; i++)
                {
                    var str = GetStringFromPtr(head);
                    arrS.Add(str);
                    pfirst = new IntPtr(pfirst.ToInt32() + sizeof(int));
                    head = (IntPtr)Marshal.PtrToStructure(pfirst, typeof(IntPtr));
                }
            }
            return arrS.ToArray();
        }

        /// <summary>
        /// Calls UseExternStatusStrings(true) when the library exports it; otherwise it does
        /// nothing.
        /// </summary>
        private void SetUsingExternalStrings()
        {
            if (_hExe == IntPtr.Zero)
            {
                return;
            }
            var ptr = DllImports.GetProcAddress(_hExe, "UseExternStatusStrings");
            if (ptr == IntPtr.Zero)
            {
                return;
            }
            var use = Marshal.GetDelegateForFunctionPointer(ptr, typeof(UseExternStatusStringsDeleg)) as UseExternStatusStringsDeleg;
            if (use != null)
            {
                use(true);
            }
        }

        /// <summary>
        /// Parent holds the Id of the containing folder, and 0 means top level under the root.
        /// </summary>
        public struct PstFolder
        {
            public int Id;
            public string Name;
            public int Parent;
        }

        /// <summary>
        /// Converts raw memory into c# list of folder structures.
        /// </summary>
        /// <param name="rawData">Pointer to raw memory.</param>
        /// <returns>List of mailbox folders.</returns>
        private List<PstFolder> GetListOfFoldersFromRaw(IntPtr rawData)
        {
            var folders = new List<PstFolder>();
            IntPtr pf = rawData;
            do
            {
                // Each record starts again from the root, so its segments are read as a path from
                // the top.
                PstFolder owner = new PstFolder()
                {
                    Id = 0,
                    Name = "Root",
                    Parent = 0
                };

                int nid = (int)Marshal.PtrToStructure(pf, typeof(int)); //DWORD 32
                pf = new IntPtr(pf.ToInt32() + sizeof(int));
                while ((short)Marshal.PtrToStructure(pf, typeof(short)) != 0)
                {
                    string name = Marshal.PtrToStringUni(pf);
                    // Example: record 3 with "Inbox" adds Inbox with Id 3 and Parent 0. Record 7
                    // with "Inbox","Sub" finds that Inbox and adds Sub with Id 7 and Parent 3.
                    owner = GetFolderItem(name, nid, owner, ref folders);
                    pf = new IntPtr(pf.ToInt32() + name.Length * 2 + 2);
                }
                pf = new IntPtr(pf.ToInt32() + sizeof(short)); //2byte Short
            } while ((short)Marshal.PtrToStructure(pf, typeof(short)) != 0);
            return folders;
        }

        /// <summary>
        /// Searches the whole list for a child of current with the same name and returns it when
        /// found. Otherwise it adds a new entry with this record's id under current and returns
        /// that.
        /// </summary>
        private PstFolder GetFolderItem(string name, int nid, PstFolder current, ref List<PstFolder> folderList)
        {
            var resItem = new PstFolder
            {
                Id = nid,
                Name = name,
                Parent = 0
            };
            foreach (var item in folderList)
            {
                if (current.Id == item.Parent && resItem.Name == item.Name)
                {
                    return item;
                }
            }
            resItem.Parent = current.Id;
            folderList.Add(resItem);
            return resItem;
        }

        #region Delegate Declarations

        private delegate bool CanUseOleDeleg();

        /// <summary>
        /// Recovery function delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int FileRecoverDeleg(
            byte[] filename,
            string result,
            byte[] signature,
            bool isAnsiEncoding);

        /// <summary>
        /// paramInfo points to the unmanaged block of ParamInfo structs built in
        /// CheckCommandLineParams.
        /// </summary>
        private delegate int CheckcommandLineParamsDeleg(ref uint bitMask, IntPtr paramInfo, [MarshalAs(UnmanagedType.I4)] int paramCnt);

        /// <summary>
        /// The two callbacks are marshalled as native function pointers. They stay valid only while
        /// their delegates are reachable, which is why RunRecover stores them in _wd and _sb.
        /// </summary>
        private delegate int DllInitializeDeleg(
            [MarshalAs(UnmanagedType.LPWStr)]
            string tempDir,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            SaWriteDiagDeleg wd,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            SaStatusBarDeleg sb
            );

        /// <summary>
        /// The file name comes already UTF-16 encoded with its terminators, and mailboxes receives
        /// a pointer to the returned string block.
        /// </summary>
        private delegate int PelnerixGetMaiboxesDeleg(
            byte[] file,
            ref IntPtr mailboxes,
            string logfile
            );

        private delegate int PelnerixSetMailboxesDeleg(
            byte[] mailboxes
            );

        private delegate int PelnerixGetOptionsDeleg(
            ref int dwForceUseBerkeleyDb,
            ref int dwDisableLlRec,
            ref int dwDisableSpaceCheck,
            ref int dwDefaultMsgClassNum,
            ref IntPtr sMsgClassList
            );

        private delegate int PelnerixSetOptionsDeleg(
            int dwForceUseBerkeleyDb,
            int dwDisableLlRec,
            int dwDisableSpaceCheck,
            byte[] sDefaultMsgClass
            );

        /// <summary>
        /// folders receives a pointer to the raw records read by GetListOfFoldersFromRaw.
        /// </summary>
        private delegate int OlrGetFoldersDeleg(
            [MarshalAs(UnmanagedType.LPWStr)]
            string filename,
            ref IntPtr folders,
            [MarshalAs(UnmanagedType.LPWStr)]
            string logName
            );

        /// <summary>
        /// Passed as a pointer to the zero-terminated id array.
        /// </summary>
        private delegate int OlrSetFoldersDeleg(
            [MarshalAs(UnmanagedType.LPArray)]
            int[] folders
            );

        private delegate void OlrSetOptionsDeleg(
            int maxEntriesForTc,
            int messagesPerFolder
            );

        private delegate void UseExternStatusStringsDeleg(
            bool flag
            );

        private delegate void PelnerixShutdownDeleg();

        /// <summary>
        /// reasonPath is the 512-byte buffer that native code fills with UTF-16 text.
        /// </summary>
        private delegate int GetLicenseLimitDeleg(
            [MarshalAs(UnmanagedType.LPWStr)]
            string filename,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] reasonPath
            );

        private delegate int GetDllVersionDeleg();

        /// <summary>
        /// The string goes in and comes back as a UTF-16 pointer.
        /// </summary>
        private delegate int GetCommandLineHelpDeleg([MarshalAs(UnmanagedType.LPWStr)] ref string helpStr);

        #endregion

        /// <summary>
        /// Marshalling structure that contains recovery result title names and values. 
        /// </summary>
        public struct RecoveryResults
        {
            public string[] ArrNames;
            public string[] ArrValues;
            public string[] ArrRating;
            public string[] ArrDesc;
        }

        /// <summary>
        /// Log messages use ToString(), so they contain the member name, such as "FileRecoverLoad",
        /// not the number.
        /// </summary>
        public enum WrapperErrors
        {
            FileRecoverLoad = -4001,
            SetBreakFlagLoad = -4002,
            ExceptionNearFr = -4003,
            DllLoad = -4004,
            ExceptionGeneral = -4005,
            PathTooLong = -4006
        }

        #endregion

    }

}
