/*
 * Describes one diagnostics run: the constructor takes the host, account, mailbox GUID and
 * impersonated mailbox from ConnectionParameters, while every flag starts false and errMessage
 * null.
 */
using System;

namespace injector.eswrapper
{
    /// <summary>
    /// The findings of a diagnostics run; the connection's own values are filled from the parameters.
    /// </summary>
    class DiagnosticsInfo
    {
        public string sCurrentUser;
        public string sMailboxGUID;
        public string sDomainController;
        public string sHost;
        public string sMbUsername;
        public string SMTP;
        public string errMessage;
        public bool bADConnected;
        public bool bADMailboxFound;
        public bool bServerPinged;
        public bool bServerPingedWithPort;
        public bool bMailboxMatched;

        public DiagnosticsInfo(ConnectionParameters pars)
        {
            // The account this process runs as, in the form DOMAIN\name, which can differ from the
            // connection's username.
            sCurrentUser = Environment.UserDomainName + "\\" + Environment.UserName;
            sMailboxGUID = pars.guid;
            sHost = pars.domain;
            sMbUsername = pars.username;
            SMTP = pars.sourceName;
        }
    }
}
