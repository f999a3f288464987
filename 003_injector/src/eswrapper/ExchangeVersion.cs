namespace injector.eswrapper
{
    /// <summary>
    /// Generation of the Exchange server the items go to, oldest first (the parsers compare them).
    /// </summary>
    public enum ExchangeVersion
    {
        ES2007,
        ES2007SP1,
        ES2007SP3,
        ES2010,
        ES2010SP1,
        ES2010SP2,
        ES2013,
        ES2016
    }

    /// <summary>
    /// MAPI property tags the parsers set by name.
    /// </summary>
    enum MapiProperties
    {
        PidTagSenderName = 0x0C1A,
        PidTagSenderEmailAddress = 0x0C1F
    }
}
