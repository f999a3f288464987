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
    }
}
