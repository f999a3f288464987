using System;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The licence key worker of protection.dll, as the user interface holds it.
    /// </summary>
    public interface IKey
    {
        int LicenseType { get; set; }

        bool SerialProcessingWas { get; set; }

        KeyErrors ProductSerialProcessing(DateTime dt, ref string error, bool showNotify);

        /// <returns>0, or -1 for a refused key (error tells why), or the activation server's error code.</returns>
        int CommitActivation(string product, string key, bool bActivate, DateTime dt, ref byte[] srvResponse, ref string errorDesc);

        /// <returns>0 when the activation code is valid for the key.</returns>
        int CheckActivation(string sKey, string sResponse);

        string GenerateHID();

        bool SaveActivationInfo(string product, bool bErase, string key, string response, string user, string company);
    }
}
