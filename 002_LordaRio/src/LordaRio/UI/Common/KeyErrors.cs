namespace LordaRio.UI.Common
{
    /// <summary>
    /// Result of a licence key check. Zero alone means success; 2 is an expired key and 3 the trial
    /// result, which the licence manager turns into its launch flags.
    /// </summary>
    public enum KeyErrors
    {
        ERROR_OK = 0,
        Success = ERROR_OK,
        INVALID_KEY = 1,
        EXPIRED_KEY = 2,
        KEY_1MINTRIAL = 3
    }
}
