using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Helpers shared by the programs of the product.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// True while a form is shown in the designer; XmlManager then reads no resources.
        /// </summary>
        public static bool IsDesignMode { get; set; }

        /// <summary>
        /// Product handle from the program's file: "C:\...\pelnerix.exe" gives "pelnerix".
        /// </summary>
        public static string GetProductFromExe(string exePath)
        {
            return Path.GetFileNameWithoutExtension(exePath).ToLowerInvariant();
        }

        /// <summary>
        /// Encrypts a saved connection password for the current user (base64 of the protected bytes).
        /// </summary>
        public static string Encrypt(string plain)
        {
            if (string.IsNullOrEmpty(plain))
                return string.Empty;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// The password Encrypt saved; empty when it can't be read back by this user.
        /// </summary>
        public static string Decrypt(string encrypted)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True on a Windows Server Core installation, which has no shell for help files and browsers.
        /// </summary>
        public static bool CheckServerCoreOs()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    return key != null && "Server Core".Equals(key.GetValue("InstallationType") as string);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shortens a path to at most maxLength characters by cutting its middle: "C:\a\...\file.pst".
        /// </summary>
        public static string TruncatePath(string path, int maxLength)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
                return path;
            const string dots = "...";
            int tail = Math.Max(0, (maxLength - dots.Length) / 2);
            int head = Math.Max(0, maxLength - dots.Length - tail);
            return path.Substring(0, head) + dots + path.Substring(path.Length - tail);
        }

        /// <summary>
        /// The licence key worker of protection.dll, loaded from the program's own folder as XmlManager loads it.
        /// </summary>
        public static IKey GetKeyWorker()
        {
            var asm = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "protection.dll"));
            return (IKey)Activator.CreateInstance(asm.GetType("LordaRio.Protection.Key"));
        }

        /// <summary>
        /// The window a second start of the program brings to the front.
        /// </summary>
        public static IntPtr ActiveFormHandle { get; set; }

        /// <summary>
        /// The value of a field, public or not, of an object of a type loaded by reflection.
        /// </summary>
        public static object GetFieldValueByReflection(Type type, object instance, string fieldName)
        {
            return type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(instance);
        }

        /// <summary>
        /// Held by the main program from its start until its window closes, so that an installer can
        /// wait for the program to close.
        /// </summary>
        public static System.Threading.Mutex CloseMutex { get; set; }

        public static void ReleaseCloseMutex()
        {
            if (CloseMutex == null)
                return;
            CloseMutex.ReleaseMutex();
            CloseMutex.Dispose();
            CloseMutex = null;
        }
    }
}
