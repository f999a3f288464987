namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Level of a log entry. The files name the same level in several ways; those names share one value.
    /// </summary>
    public enum LogType
    {
        Debug,
        Info,
        Warning,
        Error,
        Information = Info,
        FileInfo = Info,
        FileOnly = Info,
        Exception = Error,
        FileError = Error,
        FILE_ERROR = Error,
        L_ERROR = Error,
        NormalError = Error
    }
}
