using  System;
using  System.Web;
using  System.DirectoryServices;
using  System.Management.Automation;
using  System.Management.Automation.Runspaces;
using INJ = injector.eswrapper;
using AsyncClient;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Web.Services.Protocols;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector.eswrapper.xmlparser;
using injector.ExchangeWebServices;
using injector.sharedwrapper;
using injector.sqlwrapper;


namespace  injector.eswrapper { 

/// <summary>
/// Exception that merely designates that the problem is on the EsW side of
/// things.  This should never be thrown -- only the derivatives of this.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswException : System.Exception
{
    /// <summary>
    /// Every type in this file derives from this class, so one catch of EswException handles them
    /// all; put it after any more specific catch.
    /// </summary>
    public EswException() : base() {}
    public EswException(string message) : base(message) {}
    /// <summary>
    /// Passing the cause keeps the underlying error, with its stack trace, reachable through
    /// InnerException.
    /// </summary>
    public EswException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}



/// <summary>
/// Problem finding the destination folder
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswCreateFolderException : EswException
{
    /// <summary>
    /// Not derived from EswCreateItemException, so a handler for item-creation failures does not
    /// catch folder-creation failures.
    /// </summary>
    public EswCreateFolderException() : base() {}
    public EswCreateFolderException(string message) : base(message) {}
    public EswCreateFolderException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}

/// <summary>
/// Problem creating a mail item
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswCreateItemException : EswException
{

    public EswCreateItemException() : base() {}
    public EswCreateItemException(string message) : base(message) {}
    public EswCreateItemException(string message, System.Exception innerException) : 
             base (message, innerException) {}

}


/// <summary>
/// Destination is no good
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadDestinationException : EswCreateItemException
{
    /// <summary>
    /// Derives from EswCreateItemException, so a handler for that type also receives this one; a
    /// catch for this type must come before one for the base or it is never reached.
    /// </summary>
    public EswBadDestinationException() : base() {}
    public EswBadDestinationException(string message) : base(message) {}
    public EswBadDestinationException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// XML is no good
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadItemException : EswCreateItemException
{
    /// <summary>
    /// Shares the EswCreateItemException base with the bad-destination and mailbox-root errors, so
    /// catch order decides which handler runs.
    /// </summary>
    public EswBadItemException() : base() {}
    public EswBadItemException(string message) : base(message) {}
    public EswBadItemException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}
    

/// <summary>
/// Problem finding the appropriate mailbox in the different view type; don't know
/// whether this is going into the source or destination folders.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswMailboxMismatchException : EswException
{
    public EswMailboxMismatchException() : base() {}
    public EswMailboxMismatchException(string message) : base(message) {}
    public EswMailboxMismatchException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}

/// <summary>
/// Problem talking to the AD
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
public class EswADException : EswException
{
    public EswADException() : base() {}
    public EswADException(string message) : base(message) {}
    public EswADException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Problem finding mailbox when provided a 'dn' (DistinguishedName) for an
/// AD user.
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswFindMailboxException : EswException
{
    public EswFindMailboxException() : base() {}
    public EswFindMailboxException(string message) : base(message) {}
    public EswFindMailboxException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Badly formed XML prevents processing of batch XML file
///
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswBadXMLException : EswException
{
    public EswBadXMLException() : base() {}
    public EswBadXMLException(string message) : base(message) {}
    public EswBadXMLException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// No allowed to export to the root tree of the mailbox when recoverable items
/// are part of the import.
/// 
/// Namespace: Exchange Storage Wrapper
/// </summary>
[Serializable()]
public class EswExportToMailboxRootException : EswCreateItemException
{
    /// <summary>
    /// Also an EswCreateItemException, so code that handles every item-creation failure alike
    /// catches this refusal too, unless a catch for this type comes first.
    /// </summary>
    public EswExportToMailboxRootException() : base() {}
    public EswExportToMailboxRootException(string message) : base(message) {}
    public EswExportToMailboxRootException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}


/// <summary>
/// Internal exceptions can be:
/// Inconsistent state among related object;
/// Successful Powershell cmdlet execution, but state of objects is unexpected;
/// There is no such valid path, when result with no exceptions is expected
/// </summary>
[Serializable()]
public class EswInternalException : EswException
{
    /// <summary>
    /// Derives straight from EswException, so only a catch of this type or of EswException handles
    /// it.
    /// </summary>
    public EswInternalException() : base() {}
    public EswInternalException(string message) : base(message) {}
    public EswInternalException(string message, System.Exception innerException) : 
             base (message, innerException) {}
}

    /// <summary>
    /// Problem editing user's folder hierarchy
    ///
    /// Namespace: Exchange Storage Wrapper
    /// </summary>
    [Serializable()]
    public class EswEditFolderException : EswException
    {
        /// <summary>
        /// A sibling of EswCreateFolderException rather than a subtype; catching one does not catch
        /// the other.
        /// </summary>
        public EswEditFolderException() : base() {}
        public EswEditFolderException(string message) : base(message) {}
        public EswEditFolderException(string message, System.Exception innerException) : 
            base (message, innerException) {}
    }

    /// <summary>
    /// The Exchange injector. It browses the mailboxes (found with the management shell's Get-Mailbox) and their
    /// folders (EWS) of the servers it connects to, and creates the engine's items and folders in them over EWS.
    /// The addresses come from the settings: EwsUrl and PowerShellUrl, each with {0} for the host the user gives.
    /// </summary>
    public class ESWrapper : iInjector
    {
        #region Settings

        /// <summary>
        /// InitParam key of the EWS address, e.g. "https://{0}/EWS/Exchange.asmx".
        /// </summary>
        public const string EwsUrlKey = "EwsUrl";

        /// <summary>
        /// InitParam key of the management shell (remote PowerShell) address, e.g. "https://{0}/PowerShell/".
        /// </summary>
        public const string PowerShellUrlKey = "PowerShellUrl";

        public const string ExchangeShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        private const uint ServerNode = 0;
        private const uint MailboxNode = 1;
        private const uint FolderNode = 2;
        private const uint ItemNode = 3;
        private const int ReconnectAttempts = 3;
        private const int ReconnectDelay = 2000;

        #endregion

        #region Fields

        private class Connection
        {
            public ulong RootId;
            public ConnectionParameters Parameters;
            public NetworkCredential Credential;
            public string EwsUrl;
            public ServerVersionInfo VersionInfo;
            public ExchangeVersion Version;
            public Node Server;
            public List<Node> Mailboxes = new List<Node>();
        }

        private class Node
        {
            public NodeInfo Info;
            public Connection Connection;
            public ESMailboxManager Mailbox;
            public BaseFolderIdType FolderId;
        }

        private readonly string _ewsUrl;
        private readonly string _powerShellUrl;
        private readonly Dictionary<ulong, Node> _nodes = new Dictionary<ulong, Node>();
        private readonly Dictionary<string, Node> _nodesByKey = new Dictionary<string, Node>();
        private ulong _lastId;
        private ulong _lastRootId;
        private bool _localTimeZone;

        #endregion

        public event GetItemHandler OnGetItem;
        public event FolderCreateHandler OnFolderCreate;
        public event ReconnectionAttemptHandler OnReconnectionAttempt;
        public event EndReconnectingHandler OnEndReconnecting;

        public ESWrapper(List<InitParam> initParams)
        {
            foreach (InitParam param in initParams)
            {
                if (param.Key == EwsUrlKey)
                    _ewsUrl = param.Value;
                else if (param.Key == PowerShellUrlKey)
                    _powerShellUrl = param.Value;
            }
        }

        public bool InitLog(string folder)
        {
            return Logger.Init(folder);
        }

        public void SetLocalTimeZone(bool value)
        {
            _localTimeZone = value;
        }

        #region Connection

        /// <summary>
        /// RootNodes: the server node, then its mailboxes (with parameters.guid: the mailbox of that GUID only).
        /// Null when the server refuses the mailbox (impersonation of sourceName) or no mailbox has the GUID; a
        /// failed request (e.g. HTTP 401) is thrown as EswException with the WebException inside.
        /// </summary>
        public ConnectionNodes Connect(ConnectionParameters parameters)
        {
            Logger.WriteLine("Connecting to " + parameters.domain + " as " + parameters.username + " (mailbox " + parameters.sourceName + ")");
            if (_ewsUrl == null || _powerShellUrl == null)
            {
                throw new EswException("The EwsUrl and PowerShellUrl settings are missing");
            }
            var connection = new Connection
            {
                Parameters = parameters,
                Credential = new NetworkCredential(parameters.username, parameters.password),
                EwsUrl = String.Format(_ewsUrl, parameters.domain)
            };
            var session = new ESMailboxManager(connection.EwsUrl, connection.Credential, parameters.sourceName);
            try
            {
                session.Open();
            }
            catch (SoapException ex)
            {
                Logger.WriteError(ex);
                return null;
            }
            catch (WebException ex)
            {
                Logger.WriteError(ex);
                throw new EswException(WebErrorText(ex), ex);
            }
            connection.VersionInfo = session.GetServerVersionInfo();
            connection.Version = session.Version;
            lock (_nodes)
            {
                connection.RootId = ++_lastRootId;
            }
            connection.Server = AddNode(connection, null, ServerNode, "server", parameters.domain, IconID.Database);
            if (GetMailboxes(connection).Count == 0)
            {
                Disconnect(connection.Server.Info.Description);
                return null;
            }
            var nodes = new ConnectionNodes();
            nodes.RootNodes.Add(connection.Server.Info);
            nodes.RootNodes.AddRange(connection.Mailboxes.Select(m => m.Info));
            Logger.WriteLine("Connected: " + connection.Mailboxes.Count + " mailbox(es), " + session.GetExchangeProductName());
            return nodes;
        }

        public void Disconnect(ObjId serverId)
        {
            lock (_nodes)
            {
                foreach (Node node in _nodes.Values.Where(n => n.Info.Description.RootId == serverId.RootId).ToList())
                {
                    _nodes.Remove(node.Info.Description.Id);
                }
                foreach (string key in _nodesByKey.Keys.Where(k => k.StartsWith(serverId.RootId + ":")).ToList())
                {
                    _nodesByKey.Remove(key);
                }
            }
        }

        public ServerInfo GetServerInfo(ObjId id)
        {
            Node node;
            lock (_nodes)
            {
                if (!_nodes.TryGetValue(id.Id, out node))
                    return null;
            }
            ConnectionParameters parameters = node.Connection.Parameters;
            return new ServerInfo
            {
                Id = node.Connection.RootId,
                Name = parameters.domain,
                Domain = parameters.domain,
                UserName = parameters.username,
                Password = parameters.password
            };
        }

        /// <summary>
        /// The diagnostics report of the parameters' connection, as "@@key|param@@" lines.
        /// </summary>
        public List<string> GetDiagnostics(ConnectionParameters parameters)
        {
            return Diagnostics.GetDiagnostics(parameters, this);
        }

        /// <summary>
        /// Null when the parameters connect; otherwise the message key of the first failing check.
        /// </summary>
        public string GetDiagnosticsForExpert(ConnectionParameters parameters)
        {
            return Diagnostics.GetDiagnosticsForExpert(parameters, this);
        }

        #endregion

        #region Browsing

        public List<NodeInfo> GetSubLayer(ObjId id)
        {
            Node node = GetNode(id);
            try
            {
                if (node.Info.Description.Type == ServerNode)
                {
                    return GetMailboxes(node.Connection).Select(m => m.Info).ToList();
                }
                return Call(node.Connection, () => node.Mailbox.FindFolders(node.FolderId))
                    .Select(f => AddFolderNode(node, f).Info).ToList();
            }
            catch (WebException ex)
            {
                throw new EswException(WebErrorText(ex), ex);
            }
            catch (SoapException ex)
            {
                throw new EswException(ex.Message, ex);
            }
        }

        public int GetSubCnt(ObjId id)
        {
            Node node = GetNode(id);
            try
            {
                switch (node.Info.Description.Type)
                {
                    case ServerNode:
                        return GetMailboxes(node.Connection).Count;
                    case MailboxNode:
                        return Call(node.Connection, () => node.Mailbox.FindFolders(node.FolderId)).Length;
                    default:
                        return Call(node.Connection, () => node.Mailbox.GetFolder(node.FolderId)).ChildFolderCount;
                }
            }
            catch (WebException ex)
            {
                throw new EswException(WebErrorText(ex), ex);
            }
            catch (SoapException ex)
            {
                throw new EswException(ex.Message, ex);
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Creates the folders of the folder XML's ItemPath (with FolderClass for the last one) that are missing under
        /// the destination (a mailbox or folder; for the server node, the mailbox of the connection's or the XML's
        /// MailboxGUID).
        /// </summary>
        public void CreateFolderOriginal(ObjId destinationId, string xml)
        {
            try
            {
                Node destination = GetNode(destinationId);
                var parser = new XmlItemParser(xml, destination.Mailbox, destination.Connection.Version);
                Node target = destination.Mailbox != null ? destination : MailboxOf(destination, parser);
                GetFolderByPath(target, parser.GetItemPath(), parser.TryToGetNodeValue("FolderClass", parser.m_node));
            }
            catch (EswCreateFolderException)
            {
                throw;
            }
            catch (WebException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw new EswCreateFolderException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates the item of the engine's item XML in the destination folder, or with originalFolder in its ItemPath
        /// under the destination (created as needed). checkMailbox: the XML's MailboxGUID must be the destination
        /// mailbox's. A malformed item gives EswBadItemException.
        /// </summary>
        public ItemInfo CreateItemInFolder(ObjId destinationId, string xml, bool checkMailbox, bool originalFolder)
        {
            Node destination = GetNode(destinationId);
            XmlItemParser parser;
            try
            {
                parser = new XmlItemParser(xml, destination.Mailbox, destination.Connection.Version);
            }
            catch (EswBadXMLException ex)
            {
                throw new EswBadItemException(ex.Message, ex);
            }
            Node mailbox = MailboxOf(destination, parser);
            if (mailbox != destination && destination.Mailbox == null)
            {
                parser = new XmlItemParser(xml, mailbox.Mailbox, mailbox.Mailbox.Version);
            }
            if (checkMailbox && !SameGuid(parser.GetMailboxGUID(), mailbox.Mailbox.MailboxGuid))
            {
                throw new EswMailboxMismatchException(mailbox.Mailbox.Address);
            }
            ItemType item;
            try
            {
                item = parser.GetItem();
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                throw new EswBadItemException(ex.Message, ex);
            }

            Node folder;
            if (originalFolder)
                folder = GetFolderByPath(destination.Mailbox != null ? destination : mailbox, parser.GetItemPath(), null);
            else if (destination.Info.Description.Type == FolderNode)
                folder = destination;
            else if (destination.Info.Description.Type == MailboxNode)
                throw new EswExportToMailboxRootException(destination.Info.Name);
            else
                throw new EswBadDestinationException(destination.Info.Name);

            if (_localTimeZone)
            {
                ToUniversalTime(item);
            }
            try
            {
                Call(folder.Connection, () => folder.Mailbox.CreateItem(item, folder.FolderId));
            }
            catch (SoapException ex)
            {
                throw new EswCreateItemException(ex.Message, ex);
            }
            var info = new ItemInfo { Name = item.Subject };
            SetId(info.Description, folder.Connection, folder, ItemNode);
            if (OnGetItem != null)
            {
                OnGetItem(info, folder.Info.Description);
            }
            return info;
        }

        /// <summary>
        /// Gives the folder of the node the name on the server; a refusal gives EswEditFolderException.
        /// </summary>
        public void RenameFolder(ObjId folderId, string name)
        {
            Node node = GetNode(folderId);
            FolderIdType id = EditFolder(node, () => node.Mailbox.RenameFolder(node.FolderId, name));
            lock (_nodes)
            {
                _nodesByKey.Remove(node.Connection.RootId + ":" + ((FolderIdType)node.FolderId).Id);
                _nodesByKey[node.Connection.RootId + ":" + id.Id] = node;
            }
            node.FolderId = id;
            node.Info.Name = name;
        }

        /// <summary>
        /// The MailboxGUID of the XML (an item's, or a mailbox's of the engine's GUID list) must be the one of the
        /// destination's mailbox: EswMailboxMismatchException with the destination mailbox's address when it is not.
        /// </summary>
        public void CheckMailbox(ObjId destinationId, string xml)
        {
            Node destination = GetNode(destinationId);
            var parser = new XmlItemParser(xml, destination.Mailbox, destination.Connection.Version);
            Node mailbox = MailboxOf(destination, parser);
            if (!SameGuid(parser.GetMailboxGUID(), mailbox.Mailbox.MailboxGuid))
            {
                throw new EswMailboxMismatchException(mailbox.Mailbox.Address);
            }
        }

        /// <summary>
        /// Deletes the folder of the node, with its items and folders, from the server.
        /// </summary>
        public void RemoveFolder(ObjId folderId)
        {
            Node node = GetNode(folderId);
            EditFolder(node, () =>
            {
                node.Mailbox.DeleteFolder(node.FolderId);
                return node.FolderId;
            });
            lock (_nodes)
            {
                _nodes.Remove(node.Info.Description.Id);
                _nodesByKey.Remove(node.Connection.RootId + ":" + ((FolderIdType)node.FolderId).Id);
            }
        }

        private T EditFolder<T>(Node node, Func<T> edit)
        {
            if (node.Info.Description.Type != FolderNode)
            {
                throw new EswEditFolderException(node.Info.Name + " is not a folder");
            }
            try
            {
                return Call(node.Connection, edit);
            }
            catch (WebException ex)
            {
                throw new EswEditFolderException(WebErrorText(ex), ex);
            }
            catch (SoapException ex)
            {
                throw new EswEditFolderException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The dates of the item, local times, as UTC.
        /// </summary>
        private static void ToUniversalTime(ItemType item)
        {
            if (item.ReminderDueBySpecified)
            {
                item.ReminderDueBy = DateTime.SpecifyKind(item.ReminderDueBy, DateTimeKind.Local).ToUniversalTime();
            }
            foreach (ExtendedPropertyType property in item.ExtendedProperty ?? new ExtendedPropertyType[0])
            {
                DateTime local;
                if (property.ExtendedFieldURI.PropertyType == MapiPropertyTypeType.SystemTime
                    && DateTime.TryParseExact(property.Item as string, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out local))
                {
                    property.Item = local.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                }
            }
        }

        #endregion

        #region Nodes

        private Node GetNode(ObjId id)
        {
            lock (_nodes)
            {
                Node node;
                if (id == null || !_nodes.TryGetValue(id.Id, out node) || node.Info.Description.RootId != id.RootId)
                {
                    throw new EswBadDestinationException("Unknown destination");
                }
                return node;
            }
        }

        private void SetId(ObjectInfo description, Connection connection, Node parent, uint type)
        {
            lock (_nodes)
            {
                description.Id = ++_lastId;
            }
            description.RootId = connection.RootId;
            description.Type = type;
            description.Parent = parent == null ? new ObjId() : parent.Info.Description;
        }

        /// <summary>
        /// The node of the key in the connection; a new one with a new id the first time.
        /// </summary>
        private Node AddNode(Connection connection, Node parent, uint type, string key, string name, IconID icon)
        {
            lock (_nodes)
            {
                Node node;
                key = connection.RootId + ":" + key;
                if (!_nodesByKey.TryGetValue(key, out node))
                {
                    node = new Node { Connection = connection, Info = new NodeInfo { ObjectSource = ObjectSourcesTypes.Default } };
                    SetId(node.Info.Description, connection, parent, type);
                    _nodes[node.Info.Description.Id] = node;
                    _nodesByKey[key] = node;
                }
                node.Info.Name = name;
                node.Info.IconId = (int)icon;
                return node;
            }
        }

        private Node AddFolderNode(Node parent, BaseFolderType folder)
        {
            IconID icon;
            switch (folder.FolderClass)
            {
                case "IPF.Appointment": icon = IconID.Calendar; break;
                case "IPF.Contact": icon = IconID.Contact; break;
                case "IPF.Journal": icon = IconID.Journal; break;
                case "IPF.StickyNote": icon = IconID.StickyNote; break;
                case "IPF.Task": icon = IconID.Task; break;
                default: icon = IconID.Folder; break;
            }
            Node node = AddNode(parent.Connection, parent, FolderNode, folder.FolderId.Id, folder.DisplayName, icon);
            node.Mailbox = parent.Mailbox;
            node.FolderId = folder.FolderId;
            return node;
        }

        /// <summary>
        /// The mailboxes of the connection (Get-Mailbox; with a GUID in the parameters only that mailbox). Each is
        /// opened as the logon user when it is the user's own, impersonating its address otherwise.
        /// </summary>
        private List<Node> GetMailboxes(Connection connection)
        {
            var mailboxes = new List<Node>();
            string user = connection.Parameters.username.Substring(connection.Parameters.username.IndexOf('\\') + 1);
            foreach (PSObject found in RunCmdlet(connection, "Get-Mailbox"))
            {
                string guid = Property(found, "ExchangeGuid");
                if (!String.IsNullOrEmpty(connection.Parameters.guid) && !SameGuid(guid, connection.Parameters.guid))
                {
                    continue;
                }
                string address = Property(found, "PrimarySmtpAddress");
                Node node = AddNode(connection, connection.Server, MailboxNode, guid, Property(found, "Name"), IconID.Mailbox);
                if (node.Mailbox == null)
                {
                    bool own = new[] { "Name", "Alias", "UserPrincipalName", "PrimarySmtpAddress" }
                        .Any(p => String.Equals(Property(found, p), user, StringComparison.OrdinalIgnoreCase));
                    node.Mailbox = new ESMailboxManager(connection.EwsUrl, connection.Credential, own ? null : address, connection.VersionInfo)
                    {
                        Name = node.Info.Name,
                        Address = address,
                        MailboxGuid = guid
                    };
                    node.FolderId = ESMailboxManager.Root;
                }
                mailboxes.Add(node);
            }
            connection.Mailboxes = mailboxes;
            return mailboxes;
        }

        /// <summary>
        /// The mailbox node of the destination: itself or its mailbox; for the server node the mailbox of the
        /// connection's GUID, or else of the XML's MailboxGUID.
        /// </summary>
        private Node MailboxOf(Node destination, XmlItemParser parser)
        {
            if (destination.Mailbox != null)
            {
                return destination.Connection.Mailboxes.FirstOrDefault(m => m.Mailbox == destination.Mailbox) ?? destination;
            }
            string guid = String.IsNullOrEmpty(destination.Connection.Parameters.guid) ? parser.GetMailboxGUID() : destination.Connection.Parameters.guid;
            Node mailbox = destination.Connection.Mailboxes.FirstOrDefault(m => SameGuid(m.Mailbox.MailboxGuid, guid));
            if (mailbox == null)
            {
                throw new EswBadDestinationException("No mailbox with the GUID " + guid);
            }
            return mailbox;
        }

        /// <summary>
        /// The folder of the path ("Inbox/Projects") under the node, creating the missing folders (the last one of
        /// the class given).
        /// </summary>
        private Node GetFolderByPath(Node node, string path, string folderClass)
        {
            string[] names = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length; i++)
            {
                Node parent = node;
                BaseFolderType folder = Call(parent.Connection, () => parent.Mailbox.FindFolders(parent.FolderId))
                    .FirstOrDefault(f => String.Equals(f.DisplayName, names[i], StringComparison.OrdinalIgnoreCase));
                bool created = folder == null;
                if (created)
                {
                    string name = names[i];
                    string newClass = i == names.Length - 1 ? folderClass : null;
                    folder = Call(parent.Connection, () => parent.Mailbox.CreateFolder(parent.FolderId, name, newClass));
                    Logger.WriteLine("Folder created: " + path);
                }
                node = AddFolderNode(parent, folder);
                if (created && OnFolderCreate != null)
                {
                    OnFolderCreate(node.Info, parent.Info.Description);
                }
            }
            return node;
        }

        private static bool SameGuid(string a, string b)
        {
            Guid first, second;
            return Guid.TryParse(a, out first) && Guid.TryParse(b, out second) && first == second;
        }

        #endregion

        #region Server calls

        /// <summary>
        /// Runs the EWS call; when the connection is lost (no answer, not an HTTP error) it tries again
        /// ReconnectAttempts times, telling the attempts and their end through the reconnection events.
        /// </summary>
        private T Call<T>(Connection connection, Func<T> call)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    T result = call();
                    if (attempt > 1 && OnEndReconnecting != null)
                    {
                        OnEndReconnecting(true);
                    }
                    return result;
                }
                catch (WebException ex) when (ex.Status != WebExceptionStatus.ProtocolError)
                {
                    Logger.WriteLine("Connection lost: " + ex.Message);
                    if (attempt > ReconnectAttempts)
                    {
                        if (OnEndReconnecting != null)
                            OnEndReconnecting(false);
                        throw;
                    }
                    if (OnReconnectionAttempt != null)
                        OnReconnectionAttempt(connection.Server.Info.Description, attempt, ReconnectAttempts, true);
                    Thread.Sleep(ReconnectDelay);
                }
            }
        }

        /// <summary>
        /// Runs the management shell cmdlet on the connection's server as the connection's user.
        /// </summary>
        private Collection<PSObject> RunCmdlet(Connection connection, string command)
        {
            var password = new SecureString();
            foreach (char c in connection.Parameters.password ?? "")
            {
                password.AppendChar(c);
            }
            var connectionInfo = new WSManConnectionInfo(new Uri(String.Format(_powerShellUrl, connection.Parameters.domain)), ExchangeShellUri,
                new PSCredential(connection.Parameters.username, password));
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo))
                {
                    runspace.Open();
                    using (PowerShell shell = PowerShell.Create())
                    {
                        shell.Runspace = runspace;
                        shell.AddCommand(command);
                        Collection<PSObject> result = shell.Invoke();
                        if (shell.Streams.Error.Count > 0)
                        {
                            throw new EswInternalException(shell.Streams.Error[0].ToString());
                        }
                        return result;
                    }
                }
            }
            catch (RuntimeException ex)
            {
                Logger.WriteError(ex);
                throw new EswException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The text of a failed request, with the HTTP status when the server answered one (e.g. 401).
        /// </summary>
        private static string WebErrorText(WebException ex)
        {
            var response = ex.Response as HttpWebResponse;
            return response == null ? ex.Message
                : "The request failed with HTTP status " + (int)response.StatusCode + ": " + response.StatusDescription + ".";
        }

        private static string Property(PSObject found, string name)
        {
            PSPropertyInfo property = found.Properties[name];
            return property == null || property.Value == null ? null : property.Value.ToString();
        }

        #endregion
    }

}
