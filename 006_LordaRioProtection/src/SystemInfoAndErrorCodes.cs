/*
 * Declares the processor and memory information structure used for system queries and the result
 * codes returned by the activation service.
 */
using System;
using System.Security;

using LordaRio.ServiceClasses;
using LordaRio.UI.Common;


namespace LordaRio.Protection
{
    /// <summary>
    /// The field order follows the Win32 SYSTEM_INFO structure.
    /// </summary>
    internal struct SystemInfo
    {
        public uint oem;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }

    /// <summary>
    /// ERR_OK is the only success value; Key tests a result by casting it to int and comparing it
    /// with zero.
    /// </summary>
    internal enum ErrorCodes
    {
        ERR_OK = 0,
        ERR_SOCKET = 1,
        ERR_CONNECT = 2,
        ERR_SEND = 3,
        ERR_RECEIVE = 4,
        ERR_REQUEST = 5,
        ERR_BAD_RESPOND = 6,
        ERR_RSA = 7,
        ERR_BUFFER = 8,
        ERR_INTER_SERVER = 9,
        ERR_CANCEL_RECORD=10,
        ERR_LIMIT_RECORDS = 11,
        ERR_HIDS_LIMIT = 12,
        ERR_UNKNOWN_KEY = 13,
        ERR_UNKNOWN_ERROR = 14          
    }
}
