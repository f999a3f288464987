/*
 * Key-value pair laid out sequentially for native calls, each string marshalled as a UTF-16
 * pointer.
 */
using System.Runtime.InteropServices;

namespace FenlaZo
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class ParamInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string key;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string value;
    }
}
