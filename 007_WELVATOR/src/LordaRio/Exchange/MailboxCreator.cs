using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using injector.eswrapper;
using LordaRio.ServiceClasses;

namespace LordaRio.Exchange
{
    /// <summary>
    /// A new Exchange mailbox as the wizard fills it in, created through the Exchange management shell (New-Mailbox over
    /// PowerShell remoting at the PowerShellUrl setting, as the injector reaches it).
    /// </summary>
    public class MailboxCreator
    {
        public string Server;
        public string ServerUserName;
        public string ServerPassword;

        /// <summary>
        /// The mailbox's display name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The logon name (user principal name, user@domain) of the mailbox's user.
        /// </summary>
        public string UserLogonName;

        public string Password;

        /// <summary>
        /// The alias and the mailbox database; the server chooses them when they are empty.
        /// </summary>
        public string Alias;

        public string Database;

        /// <summary>
        /// After a creation: the new mailbox's database is mounted, so the mailbox can be opened.
        /// </summary>
        public bool DatabaseIsMounted;

        /// <summary>
        /// Creates the mailbox on the server given by its address, logging in with Basic authentication.
        /// </summary>
        public bool CreateMailboxByIp(string user, string password, string server, out string exception)
        {
            return CreateMailbox(user, password, server, AuthenticationMechanism.Basic, out exception);
        }

        /// <summary>
        /// Creates the mailbox on the server given by its name, logging in with Kerberos.
        /// </summary>
        public bool CreateMailboxByName(string user, string password, string server, out string exception)
        {
            return CreateMailbox(user, password, server, AuthenticationMechanism.Kerberos, out exception);
        }

        /// <summary>
        /// New-Mailbox, then Get-MailboxDatabase -Status for the database it went into. The shell's error is the
        /// exception text of a refusal.
        /// </summary>
        private bool CreateMailbox(string user, string password, string server, AuthenticationMechanism authentication, out string exception)
        {
            exception = null;
            string url = UGStartup.InitParams.First(p => p.Key == ESWrapper.PowerShellUrlKey).Value;
            var connectionInfo = new WSManConnectionInfo(new Uri(string.Format(url, server)), ESWrapper.ExchangeShellUri, new PSCredential(user, Secure(password)))
            {
                AuthenticationMechanism = authentication
            };
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo))
                {
                    runspace.Open();
                    string database;
                    using (PowerShell shell = PowerShell.Create())
                    {
                        shell.Runspace = runspace;
                        shell.AddCommand("New-Mailbox").AddParameter("Name", Name).AddParameter("UserPrincipalName", UserLogonName)
                             .AddParameter("Password", Secure(Password));
                        if (!string.IsNullOrEmpty(Alias))
                        {
                            shell.AddParameter("Alias", Alias);
                        }
                        if (!string.IsNullOrEmpty(Database))
                        {
                            shell.AddParameter("Database", Database);
                        }
                        PSObject created = shell.Invoke().FirstOrDefault();
                        if (shell.Streams.Error.Count > 0 || created == null)
                        {
                            exception = shell.Streams.Error.Count > 0 ? shell.Streams.Error[0].ToString() : null;
                            return false;
                        }
                        database = created.Properties["Database"].Value.ToString();
                    }
                    using (PowerShell shell = PowerShell.Create())
                    {
                        shell.Runspace = runspace;
                        shell.AddCommand("Get-MailboxDatabase").AddParameter("Identity", database).AddParameter("Status");
                        PSObject found = shell.Invoke().FirstOrDefault();
                        DatabaseIsMounted = found != null && true.Equals(found.Properties["Mounted"].Value);
                    }
                    return true;
                }
            }
            catch (RuntimeException ex)
            {
                exception = ex.Message;
                return false;
            }
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }
}
