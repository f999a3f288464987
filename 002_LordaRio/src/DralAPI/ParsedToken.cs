namespace DralAPI
{
    /// <summary>
    /// Payload of a session token: its expiry time in Unix seconds and its user.
    /// </summary>
    public class ParsedToken
    {
        public long exp_time;
        public string user_role;
        public string username;
    }

    public enum CheckErrorResult
    {
        TokenRetrieved,
        TokenRetrievingFailed
    }
}
