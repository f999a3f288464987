namespace LordaRio.UI.Common
{
    /// <summary>
    /// Kind of a saved connection and of the injector that serves it: an Exchange mailbox or a SQL Server. The
    /// number is the injector type InjectorFactory creates.
    /// </summary>
    public enum InjectionTypes
    {
        EsWrapper,
        SqlWrapper,
        Exchange = EsWrapper,
        ExchangeServer = EsWrapper,
        SqlServer = SqlWrapper,
        MSSqlbackupFile = SqlWrapper
    }
}
