/*
 * Runs connectivity checks for a mailbox connection and reports the outcome in two ways.
 * GetDiagnostics runs the steps in order until one throws: GUID parse, domain controller, AD
 * lookup unless the GUID is PF_GUID, ping, TCP port 443 and mailbox connect. It records each
 * result in a DiagnosticsInfo, and GetString turns those flags into a list of @@key|value@@ tokens
 * that stops at the first failed step. GetDiagnosticsForExpert instead runs the HardCheck methods,
 * which signal failure only by throwing EswException, and returns the message that matters, or
 * null when all pass. GetErrorMessage marks embedded tokens with ##R and maps known web service,
 * 401 and /EWS errors to fixed tokens.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web.Services;
using AsyncClient.DataTypes.Full;

namespace injector.eswrapper
{
    static class Diagnostics
    {

        /// <summary>
        /// Marker GUID: when the connection's GUID, or the info's sMailboxGUID in GetString, equals
        /// it, the AD connection and AD mailbox steps are skipped.
        /// </summary>
        public static string PF_GUID = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";

        /// <summary>
        /// Any exception ends the run. Flags set before it stay true and the rest keep whatever
        /// DiagnosticsInfo started them with, so GetString reports up to the failing step, and the
        /// exception text goes to errMessage for the error line.
        /// </summary>
        public static List<string> GetDiagnostics(ConnectionParameters pars, ESWrapper mailbox)
        {
            DiagnosticsInfo info = new DiagnosticsInfo(pars);
            try
            {
                Logger.WriteLine("*Getting Diagnostics*");
                Logger.WriteLine("GUID: " + pars.guid);

                // An invalid GUID string throws here, before any directory or network step, and
                // ends the run through the general catch.
                var guid = new Guid(pars.guid);

                Logger.WriteLine("**Looking for domain controller");
                // If the current domain or a controller cannot be reached, these calls throw and
                // the run ends before the AD and ping steps.
                DomainController domCtrl = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain)).FindDomainController();
                if (domCtrl != null)
                {
                    info.sDomainController = domCtrl.Name;
                }
                if (pars.guid != PF_GUID)
                {
                    Logger.WriteLine("**Looking for AD");

                    string namingContext = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path;
                    Logger.WriteLine("aDE: " + namingContext);
                    // Set only after the naming context was read; the EswADException catch below
                    // resets it to false.
                    info.bADConnected = true;
                    Logger.WriteLine("**Looking for Mailbox in AD");
                    // Check if we can find mailbox in AD...                    
                    info.bADMailboxFound = FindMailboxInAD(namingContext, pars.guid);
                    Logger.WriteLine("username: " + pars.username);
                    Logger.WriteLine("address: " + pars.sourceName);
                    Logger.WriteLine("domain: " + pars.domain);
                }
                Logger.WriteLine("**Pinging server");
                info.bServerPinged = PingServer(pars.domain);

                Logger.WriteLine("**Pinging 443 port");
                // catchException is false, so a DNS or socket failure throws and ends the run here
                // instead of returning false.
                info.bServerPingedWithPort = CheckPort(pars.domain, 443, false);

                // A TCP connect on 443 proves the host is reachable even when ICMP ping gets no
                // reply, so the ping flag is forced true for the report.
                if (info.bServerPingedWithPort)
                {
                    info.bServerPinged = true;
                }

                Logger.WriteLine("**Trying to connect to Mailbox");
                // A null connection becomes an EswException so it is reported like other failures;
                // its message starts with @, so GetString appends it after the error label.
                if (mailbox.Connect(pars) == null)
                {
                    throw new EswException("@@##RUnableToConnectToMailboxText@@");
                }
                info.bMailboxMatched = true;
            }
            catch (EswADException ex)
            {
                // Only this exception type clears bADConnected, so for a non-PF_GUID mailbox
                // GetString stops at the AD connection line.
                info.bADConnected = false;
                info.errMessage = ex.Message;
                Logger.WriteError(ex);
            }
            catch (EswException ex)
            {
                info.errMessage = ex.Message;
                Logger.WriteError(ex);
            }
            catch (Exception ex)
            {
                info.errMessage = ex.Message;
                Logger.WriteError(ex);
            }
            return GetString(info);
        }

        /// <summary>
        /// Returns the first hard failure's message, or null when everything passes. A bad domain
        /// name returns at once. A ping failure is only remembered: if port 443 then fails too, the
        /// ping message is returned; if the port answers, the ping failure is dropped and the
        /// mailbox check runs.
        /// </summary>
        public static string GetDiagnosticsForExpert(ConnectionParameters parameters, ESWrapper mailbox)
        {
            Logger.WriteLine("*Getting Diagnostics for Expert mode*");
            Logger.WriteLine("username: " + parameters.username);            
            Logger.WriteLine("address: " + parameters.sourceName);
            Logger.WriteLine("domain: " + parameters.domain);
            try
            {
                string errorMessage = null;
                HardCheckDomainName(parameters.domain);
                try
                {
                    HardCheckPingServer(parameters.domain);
                }
                catch (EswException ex)
                {
                    errorMessage = ex.Message;
                }
                try
                {
                    HardCheck443Port(parameters.domain);
                }
                catch (EswException ex)
                {
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        return errorMessage;
                    }

                    return ex.Message;
                }

                HardCheckImpersonationAndConnection(parameters, mailbox);
            }
            catch (EswException ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Each failing step adds its line and then throws, so later steps are never listed. The
        /// catch then adds the error line, if the step left an error message.
        /// </summary>
        private static List<string> GetString(DiagnosticsInfo info)
        {
            List<string> result = new List<string>();
            try
            {
                // The current user line is always first, even when a later step throws.
                result.Add(String.Format("@@ESDiagnostics/CurrentUserText|{0}@@", info.sCurrentUser));
                if (info.sMailboxGUID != PF_GUID)
                {
                    result.Add(String.Format("@@ESDiagnostics/MailboxGUIDText|{0}@@", info.sMailboxGUID));
                }
                // A failed AD connection stops the report before the domain controller line; that
                // line itself never stops it, and an empty name is shown as unavailable.
                if (info.sMailboxGUID != PF_GUID)
                {
                    // Check AD Connection
                    if (info.bADConnected)
                        result.Add("@@ESDiagnostics/ADConnectionText@@@@ESDiagnostics/OkMsg@@");
                    else
                    {
                        result.Add("@@ESDiagnostics/ADConnectionText@@@@##RESDiagnostics/FailText@@");
                        // Each throw new Exception() here only jumps to the catch; it carries no
                        // message of its own.
                        throw new Exception();
                    }
                }
                // Check domain controller
                result.Add((String.IsNullOrEmpty(info.sDomainController))
                    ? "@@ESDiagnostics/DomainControllerFoundInADText@@@@##RESDiagnostics/UnavailableText@@"
                    : String.Format("@@ESDiagnostics/DomainControllerFoundInADParamText|{0}@@", info.sDomainController));
                if (info.sMailboxGUID != PF_GUID)
                {
                    // Check mailbox in AD
                    if (info.bADMailboxFound)
                        result.Add("@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@");
                    else
                    {
                        result.Add("@@ESDiagnostics/MailboxFoundInADText@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }

                    // Host, username and SMTP lines appear only once the AD mailbox was found; for
                    // PF_GUID only the host is listed.
                    result.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", info.sHost));
                    result.Add(String.Format("@@ESDiagnostics/MailboxUsernameText|{0}@@", info.sMbUsername));
                    result.Add(String.Format("@@ESDiagnostics/MailboxSMTPText|{0}@@", info.SMTP));
                }
                else
                {
                    result.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", info.sHost));
                }
                
                    // The ping, port and mailbox connect lines are checked for every GUID, after
                    // the host line.
                    if (info.bServerPinged)
                        result.Add("@@ESDiagnostics/PingServer@@@@ESDiagnostics/SuccessText@@");
                    else
                    {
                        result.Add("@@ESDiagnostics/PingServer@@@@##RESDiagnostics/FailText@@");
                        throw new Exception();
                    }
                    if (info.bServerPingedWithPort)
                        result.Add("@@ESDiagnostics/PortResponding@@@@ESDiagnostics/YesMsg@@");
                    else
                    {
                        result.Add("@@ESDiagnostics/PortResponding@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }
                    // Check connection
                    if (info.bMailboxMatched)
                        result.Add("@@ESDiagnostics/MailboxFoundInES@@@@ESDiagnostics/YesMsg@@");
                    else
                    {
                        result.Add("@@ESDiagnostics/MailboxFoundInES@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }
            }
            catch (Exception)
            {
                // A step can fail without an error message (no IPv4 address for the port check).
                if (info.errMessage == null)
                    return result;
                // A message starting with @ is already a token and is appended after the label;
                // any other text becomes the label's parameter, e.g. "timeout" gives
                // @@##RESDiagnostics/ErrorMessageParamText|timeout@@.
                if (!info.errMessage.StartsWith("@"))
                {
                    result.Add("@@##RESDiagnostics/ErrorMessageParamText|" + GetErrorMessage(info.errMessage) + "@@");
                }
                else
                {
                    result.Add("@@##RESDiagnostics/ErrorMessageText@@" + GetErrorMessage(info.errMessage));
                }
            }
            return result;
        }

        private static string GetErrorMessage(string errMsg)
        {
            // Add ## to all text messages, that shouldn't be translated           
            Regex regex = new Regex(@"\@\@([^\@]+)\@\@");
            // Matches are taken from the original string, so each insert position is shifted by
            // the prefixes already added: in "@@A@@ x @@B@@" the second token's text starts at 10
            // and gets its prefix at 13.
            int charsInserted = 0;
            foreach (Match match in regex.Matches(errMsg))
            {
                if (!match.Groups[1].Value.StartsWith("##R"))
                {                    
                    int insertPosition = match.Groups[1].Index;
                    errMsg = errMsg.Insert(insertPosition + charsInserted, "##R");
                    charsInserted += "##R".Length;
                }
            }

            // Web service errors carry a stack trace. The text is cut from the first ':' to "at
            // Microsoft" when both are present, with the colon first.
            if (errMsg.Contains("System.Web.Services"))
            {
                // Example: "System.Web.Services.X: Bad request at Microsoft..." yields ": Bad
                // request " with the colon kept. If "at Microsoft" is missing or comes before the
                // colon, length is not positive and the later checks run.
                int colon = errMsg.IndexOf(':');
                int length = errMsg.IndexOf("at Microsoft", StringComparison.Ordinal) - colon;
                if (colon >= 0 && length > 0)
                    return errMsg.Substring(colon, length);
            }
            // The tokens returned here carry no ##R, unlike the tokens already embedded in the
            // text.
            if (errMsg.Contains("401"))
            {
                return "@@ESDiagnostics/LoginError@@";
            }
            if (errMsg.Contains("/EWS"))
            {
                return "@@ESDiagnostics/EWSUnavailableError@@";
            }
            return errMsg;
        }


        /// <summary>
        /// Returns false for an empty host and for every reply status other than Success; only a
        /// timeout is logged. Ping.Send can itself throw, e.g. for an unresolvable name:
        /// GetDiagnostics then ends its run, and HardCheckPingServer wraps it as PingError.
        /// </summary>
        public static bool PingServer(string host)
        {
            if (String.IsNullOrEmpty(host)) return false;
            host = host.Trim();

            PingReply pingReply;
            using (Ping sender = new Ping())
            {
                Logger.WriteLine("Pinging IP: " + host);
                pingReply = sender.Send(host, 10000); // 10 sec timeout
            }
            if (pingReply.Status == IPStatus.Success)
            {
                Logger.WriteLine("Pinged Successfully");
                return true;
            }
            if (pingReply.Status == IPStatus.TimedOut)
            {
                Logger.WriteLine("[WARNING] PingServer: TimeOut");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same probe with a caller-chosen timeout, returning the round trip in milliseconds; every
        /// failure returns long.MaxValue, so a failed host compares as slower than any reached one.
        /// </summary>
        public static long PingServer(string host, int timeout)
        {
            if (String.IsNullOrEmpty(host)) return long.MaxValue; 
            host = host.Trim();

            PingReply pingReply;
            using (Ping sender = new Ping())
            {
                Logger.WriteLine("Pinging IP: " + host);
                pingReply = sender.Send(host, timeout);
            }
            if (pingReply.Status == IPStatus.Success)
            {
                Logger.WriteLine("Pinged Successfully (" + pingReply.RoundtripTime + " ms)");
                return pingReply.RoundtripTime;
            }
            if (pingReply.Status == IPStatus.TimedOut)
            {
                Logger.WriteLine("[WARNING] PingServer: TimeOut");
                return long.MaxValue;
            }
            return long.MaxValue;
        }

        /// <summary>
        /// Resolves the host, takes the first IPv4 address and opens a blocking TCP connection to
        /// it. No IPv4 address returns false without an exception. With catchException false, DNS
        /// and connect errors such as a refused port are rethrown; with true they become false.
        /// </summary>
        public static bool CheckPort(string host, int port, bool catchException = false)
        {
            try
            {
                if (String.IsNullOrEmpty(host)) return false;
                IPAddress ipAddress = null;

                foreach (IPAddress ip in System.Net.Dns.GetHostAddresses(host))
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = ip;
                        break;
                    }
                }

                if (ipAddress == null) return false;
                // The socket is disposed when the using block ends, so the check does not hold the
                // connection open.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(ipAddress, port);

                    if (socket.Connected)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                if (catchException) return false;
                throw;
            }
        }

        // Find particular mailbox in AD, using GUID
        private static bool FindMailboxInAD(string searchRoot, string mailboxGUID)
        {
            // Never returns false: a missing mailbox throws EswFindMailboxException, so callers
            // learn of it through their catch.
            SearchResult found;
            // Searches the whole subtree below the naming context path and follows every referral
            // the directory returns.
            using (var searcher = new DirectorySearcher(searchRoot) { ReferralChasing = ReferralChasingOption.All })
            {
                searcher.Filter = "(&(objectClass=user)(msExchMailboxGuid=" + ESWUtils.GetADGuidString(mailboxGUID) + "))";
                searcher.SearchScope = SearchScope.Subtree;
                searcher.PropertiesToLoad.Add("mail");
                searcher.PropertiesToLoad.Add("displayname");
                searcher.PropertiesToLoad.Add("samaccountname");
                found = searcher.FindOne();
            }
            if (found == null)
            {
                throw new EswFindMailboxException("@@##RCanNotFindMailboxInADText@@");
            }
            return true;
        }

         

        #region HardChecks

        /// <summary>
        /// Throws EswException with DomainNameError when the name is empty or resolves to no
        /// address; "localhost" is first replaced by this machine's host name so it goes through
        /// the same lookup. Otherwise returns true.
        /// </summary>
        private static bool HardCheckDomainName(string domain)
        {
            try
            {            
                if (String.IsNullOrEmpty(domain))
                {
                    throw new EswException("@@ESDiagnostics/DomainNameError@@");
                }

                if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    domain = Dns.GetHostName();
                }
                var addressList = ESWUtils.GetIPListFromDomain(domain);
                if (addressList.Count < 1)
                {
                    throw new EswException("@@ESDiagnostics/DomainNameError@@");
                }
                return true;
            }
            catch (EswException)
            {
                // EswException passes through unchanged; anything else from the lookup is wrapped,
                // so callers only need to catch EswException.
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/DomainNameError@@", ex);
            }
        }
       
        /// <summary>
        /// Same pattern as the domain check: a false ping or any ping exception becomes an
        /// EswException with PingError.
        /// </summary>
        private static bool HardCheckPingServer(string name)
        {
            try
            {
                if (PingServer(name))
                    return true;
                throw new EswException("@@ESDiagnostics/PingError@@");
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/PingError@@", ex);
            }
        }

        /// <summary>
        /// Calls CheckPort with catchException false, so DNS and socket errors arrive here and get
        /// the same message as a closed port or a host without an IPv4 address.
        /// </summary>
        private static bool HardCheck443Port(string name)
        {
            try
            {
                if (CheckPort(name, 443))
                    return true;
                throw new EswException("@@ESDiagnostics/Ping433Error@@");
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/Ping433Error@@", ex);
            }
        }

        /// <summary>
        /// Maps an error text to a token by substring: 401 wins over /EWS, and anything else gives
        /// UnknownError, which HardCheckImpersonationAndConnection treats as "not recognized".
        /// </summary>
        private static string GetEwsExceptionText(Exception ex)
        {
            if (ex.Message.Contains("401"))
            {
                return "@@ESDiagnostics/LoginError@@";
            }
            if (ex.Message.Contains("/EWS"))
            {
                return "@@ESDiagnostics/EWSUnavailableError@@";
            }
            return "@@ESDiagnostics/UnknownError@@";
        }

        /// <summary>
        /// Tells impersonation problems from login problems with up to two connects: first as
        /// requested, then with sourceName cleared. Returns true only when the first connect
        /// succeeds; every other outcome throws an EswException.
        /// </summary>
        private static bool HardCheckImpersonationAndConnection(ConnectionParameters parameters, ESWrapper mailbox)
        {
            EswException savedEx = null;
            // Try to connect with impersonation
            try
            {
                if (mailbox.Connect(parameters) != null)
                    return true;
            }
            catch (EswException ex)
            {
                // Without a sourceName the retry would repeat the same connect, so a recognized
                // 401 or /EWS error is thrown right away; an unrecognized one is kept and the
                // retry still runs.
                if (parameters.sourceName == null)
                {
                    string exceptText = GetEwsExceptionText(ex);
                    if (!exceptText.Equals("@@ESDiagnostics/UnknownError@@"))
                    {                        
                        throw new EswException(exceptText, ex);
                    }
                }
                savedEx = ex;
            }
            catch (Exception ex)
            {                
                // Non-Esw failures of the first connect are not retried; they are mapped straight
                // to a token.
                throw new EswException(GetEwsExceptionText(ex), ex);
            }
            // Try to connect without impersonation
            try
            {
                // Changes the passed parameters object; the first connect has already used the
                // original sourceName.
                parameters.sourceName = null;
                if (mailbox.Connect(parameters) != null)
                {
                    // Impersonation error
                    throw new EswException("@@ESDiagnostics/ImpersonationError@@");
                }
                // Login error
                throw new EswException("@@ESDiagnostics/LoginError@@");
            }
            catch (EswException ex)
            {
                // The first attempt's error is preferred because it describes the requested
                // impersonated connection, unless the plain connect worked: then it was the impersonation.
                if (savedEx != null && ex.Message != "@@ESDiagnostics/ImpersonationError@@")
                    throw savedEx;
                throw;
            }
            catch (Exception ex)
            {
                // The retry can fail like the first attempt (e.g. a WebException); it is reported
                // the same way instead of escaping the expert check.
                if (savedEx != null)
                    throw savedEx;
                throw new EswException(GetEwsExceptionText(ex), ex);
            }
        }

        #endregion
    }
}
