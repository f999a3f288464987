using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// A notification of the engine: what happened (Code) and its text or parameters (Description).
    /// </summary>
    public class Notify
    {
        public NotifyCode Code;
        public string Description = string.Empty;
    }

    /// <summary>
    /// Answer of a callback. Only GQST_CANCEL (Aborted) asks the client to stop sending the rest of a reply; every other
    /// value lets it go on.
    /// </summary>
    public enum QueryState
    {
        GQST_STUB = 0,
        TRUE = GQST_STUB,
        Complete = GQST_STUB,
        Breaked = GQST_STUB,
        Running = 1,
        GQST_CANCEL = -1,
        Aborted = GQST_CANCEL
    }
}
