namespace LordaRio.UI.Common
{
    /// <summary>
    /// Kind of a saved connection: an Exchange mailbox or a SQL Server.
    /// </summary>
    public enum InjectionTypes
    {
        EsWrapper,
        SqlWrapper
    }
}
