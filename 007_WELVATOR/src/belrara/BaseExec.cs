/*
 * Declares the native entry points of idllwrap.dll through platform invoke, along with two
 * helpers. The library is loaded on the first call to any extern, so IsDllHere can be checked
 * first to avoid a DllNotFoundException. Strings are marshaled with the DllImport default
 * character set, and most functions return an int code that GetErrorText can turn into text.
 * Callbacks must be registered through SetExecCallbacks before a script runs.
 */
using System;

namespace belrara
{
    class BaseExec
    {
        public const string DllName = "idllwrap.dll";

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int HelloWorld(string hello);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int Initialize(string  handle);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int Open(string connstring);

        /// <summary>
        /// The list comes back as a native pointer that the caller must marshal itself; the same
        /// holds for the out pointers of GetErrorText and GetScriptsFromList.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int GetDatabases(out IntPtr bases);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int CreateDatabase(string name);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int SetDatabase(string name);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int Cancel();

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int ExecuteScript(string path);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int ExecuteScriptList(string path);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int Close();

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int GetErrorText(int code, out IntPtr desc);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int GetScriptsFromList(string path, out IntPtr desc, int mode);

        [System.Runtime.InteropServices.DllImport(DllName)]
        public static extern int SetLog(string path);

        /// <summary>
        /// Kept private because it takes raw function pointers; SetExecCallbacks builds them from
        /// managed delegates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllName)]
        private static extern int SetCallbacks(IntPtr progress, IntPtr complete);

        //This function sets pointers to call-back functions before script execution
        public static int SetExecCallbacks(_OnExecScriptProgress cbkProgress, _OnExecScriptComplete cbkComplete)
        {
            // The pointer does not keep the delegate alive, so the caller must hold references to
            // both delegates for as long as native code may call them, or the garbage collector
            // can free them.
            IntPtr ptrProgress = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(cbkProgress);
            IntPtr ptrComplete = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(cbkComplete);
            SetCallbacks(ptrProgress, ptrComplete);
            // Returns 0 whatever SetCallbacks returned, so a native failure is not reported here.
            return 0;
        }
 
        /// <summary>
        /// Checks the bare file name against the current working directory only, not the loader's
        /// search path, so it can return false even though the loader would still find the DLL
        /// elsewhere.
        /// </summary>
        public static bool IsDllHere()
        {
            try
            {
                if (System.IO.File.Exists(DllName))
                    return true;
            }
            catch(Exception)
            {
                return false;
            }
            return false;
        }
    }
}
