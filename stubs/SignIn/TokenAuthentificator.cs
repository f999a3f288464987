// Stand-in for the sign-in service that hands out session tokens (a login dialog backed by the
// maker's server, which cannot be had here). It signs nobody in: every request ends as cancelled.
using System;

namespace LordaRio.UI
{
    public static class TokenAuthentificator
    {
        /// <summary>
        /// A new session token, or String.Empty when the login is cancelled (always, here).
        /// </summary>
        public static string retrieveToken()
        {
            return String.Empty;
        }
    }
}
