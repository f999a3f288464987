// Stand-in for Active Directory as the injector's Diagnostics and ESWUtils reach it (System.DirectoryServices, which
// Mono does not implement, and a directory server this machine lacks): the directory of the Exchange organisation the
// process last opened the management shell of (the PowerShell stand-in's last runspace). Its domain controller is that
// host, its naming context is made from the logon's domain (administrator@contoso.example: DC=contoso,DC=example), and
// a search by msExchMailboxGuid asks the server's Get-Mailbox, so it finds a mailbox only when the server has its GUID.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Subtree = 2
    }

    public enum ReferralChasingOption
    {
        All = 96
    }

    /// <summary>
    /// An object of the directory by its LDAP path; LDAP://RootDSE has the defaultNamingContext.
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        public DirectoryEntry(string path)
        {
            Path = path;
            Properties = new PropertyCollection();
            if (String.Equals(path, "LDAP://RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                Properties.Add("defaultNamingContext", Domain.NamingContext(Domain.Organisation()));
            }
        }

        public string Path { get; private set; }

        public PropertyCollection Properties { get; private set; }

        public void Dispose()
        {
        }
    }

    public class PropertyCollection
    {
        private readonly StringDictionary _values = new StringDictionary();

        internal void Add(string name, string value)
        {
            _values[name] = value;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(_values[propertyName]); }
        }
    }

    public class PropertyValueCollection
    {
        internal PropertyValueCollection(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    /// <summary>
    /// A search of the directory; the filters answered are those naming a user's msExchMailboxGuid (\xx per byte).
    /// </summary>
    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(string filter)
        {
            Filter = filter;
            PropertiesToLoad = new StringCollection();
        }

        public string Filter { get; set; }

        public SearchScope SearchScope { get; set; }

        public ReferralChasingOption ReferralChasing { get; set; }

        public StringCollection PropertiesToLoad { get; private set; }

        /// <summary>
        /// The user whose mailbox has the filter's GUID; null when the server has no such mailbox.
        /// </summary>
        public SearchResult FindOne()
        {
            Match guid = Regex.Match(Filter ?? "", @"msExchMailboxGuid=((?:\\[0-9a-fA-F]{2}){16})");
            if (!guid.Success)
            {
                throw new NotSupportedException("The stand-in answers only searches by msExchMailboxGuid: " + Filter);
            }
            var wanted = new Guid(guid.Groups[1].Value.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16)).ToArray());
            WSManConnectionInfo organisation = Domain.Organisation();
            using (Runspace runspace = RunspaceFactory.CreateRunspace(organisation))
            using (PowerShell shell = PowerShell.Create())
            {
                runspace.Open();
                shell.Runspace = runspace;
                Collection<PSObject> mailboxes = shell.AddCommand("Get-Mailbox").Invoke();
                PSObject found = mailboxes.FirstOrDefault(m => wanted.Equals(m.Properties["ExchangeGuid"].Value));
                return found == null ? null
                    : new SearchResult("LDAP://CN=" + found.Properties["Name"].Value + ",CN=Users," + Domain.NamingContext(organisation));
            }
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        internal SearchResult(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType)
        {
            ContextType = contextType;
        }

        public DirectoryContextType ContextType { get; private set; }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The domain of the Exchange organisation; its one domain controller is the Exchange host.
    /// </summary>
    public class Domain
    {
        private readonly WSManConnectionInfo _organisation;

        private Domain(WSManConnectionInfo organisation)
        {
            _organisation = organisation;
        }

        public static Domain GetDomain(DirectoryContext context)
        {
            return new Domain(Organisation());
        }

        public DomainController FindDomainController()
        {
            return new DomainController(_organisation.ConnectionUri.Host);
        }

        /// <summary>
        /// The management shell connection the process opened last; none: this machine is in no domain.
        /// </summary>
        internal static WSManConnectionInfo Organisation()
        {
            WSManConnectionInfo organisation = Runspace.LastOpened;
            if (organisation == null)
            {
                throw new ActiveDirectoryObjectNotFoundException("Current security context is not associated with an Active Directory domain or forest.");
            }
            return organisation;
        }

        /// <summary>
        /// DC=... of each part of the logon's domain (user@contoso.example or CONTOSO\user).
        /// </summary>
        internal static string NamingContext(WSManConnectionInfo organisation)
        {
            string logon = organisation.Credential.UserName;
            string domain = logon.Contains("\\") ? logon.Split('\\')[0] : logon.Substring(logon.IndexOf('@') + 1);
            return String.Join(",", domain.Split('.').Select(part => "DC=" + part));
        }
    }

    public class DomainController
    {
        internal DomainController(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
