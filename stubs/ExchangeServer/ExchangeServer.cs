// Stand-in for a Microsoft Exchange server as the injector reaches it: Exchange Web Services (SOAP at /EWS/Exchange.asmx:
// GetFolder, FindFolder, CreateFolder, UpdateFolder (its name), DeleteFolder, CreateItem, with impersonation) and the
// management shell (cmdlets POSTed by the PowerShell stand-in to /PowerShell/: Get-Mailbox, New-Mailbox,
// Get-MailboxDatabase). Both take Basic authentication against the mailboxes' logons.
//
//   mono ExchangeServer.exe <port> <data folder> [<administrator logon> <password>]
//
// It listens on the loopback address and keeps everything in the data folder: mailboxes.xml (databases and mailboxes:
// name, alias, logon (UPN), address, GUID, password, database, administrator flag), one directory per mailbox (named by
// its address) whose subdirectories are its folders (a ".class" file holds a class other than IPF.Note) and each item
// created as "<id>.xml", the item element as the client sent it. The logon given on the command line is created, as
// an administrator (all mailboxes, impersonation, the cmdlets), when the folder has no mailbox of that logon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ExchangeServer
{
    public static class Program
    {
        private static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";

        /// <summary>
        /// The folders of a new mailbox with their distinguished ids and classes.
        /// </summary>
        private static readonly string[][] DefaultFolders =
        {
            new[] { "inbox", "Inbox", "IPF.Note" }, new[] { "drafts", "Drafts", "IPF.Note" },
            new[] { "sentitems", "Sent Items", "IPF.Note" }, new[] { "deleteditems", "Deleted Items", "IPF.Note" },
            new[] { "outbox", "Outbox", "IPF.Note" }, new[] { "junkemail", "Junk Email", "IPF.Note" },
            new[] { "calendar", "Calendar", "IPF.Appointment" }, new[] { "contacts", "Contacts", "IPF.Contact" },
            new[] { "notes", "Notes", "IPF.StickyNote" }, new[] { "tasks", "Tasks", "IPF.Task" },
            new[] { "journal", "Journal", "IPF.Journal" }
        };

        private static string _root;
        private static XDocument _store;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ExchangeServer.exe <port> <data folder> [<administrator logon> <password>]");
                Environment.Exit(2);
            }
            _root = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(_root);
            string storeFile = Path.Combine(_root, "mailboxes.xml");
            _store = File.Exists(storeFile) ? XDocument.Load(storeFile)
                : new XDocument(new XElement("Exchange", new XElement("Database", new XAttribute("name", "Mailbox Database 01"), new XAttribute("mounted", "true"))));
            if (args.Length >= 4 && FindMailbox(args[2]) == null)
            {
                XElement admin = NewMailbox(args[2].Split('@')[0], args[2], args[2].Split('@')[0], args[3], (string)_store.Root.Element("Database").Attribute("name"));
                admin.SetAttributeValue("admin", "true");
            }
            Save();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + IPAddress.Loopback + ":" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Exchange stand-in listening on port " + args[0] + ", data in " + _root);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Reply(context, 500, "text/plain", ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            XElement user = Logon(context.Request.Headers["Authorization"]);
            if (user == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Exchange\"");
                Reply(context, 401, "text/plain", "401 Unauthorized");
                return;
            }
            string path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            XElement request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = XElement.Parse(reader.ReadToEnd());
            }
            if (path == "/ews/exchange.asmx")
            {
                Ews(context, user, request);
            }
            else if (path == "/powershell")
            {
                var results = new XElement("Results");
                foreach (XElement command in request.Elements("Command"))
                {
                    try
                    {
                        results.Add(Cmdlet(user, (string)command.Attribute("name"),
                            command.Elements("Parameter").ToDictionary(p => (string)p.Attribute("name"), p => p.Value, StringComparer.OrdinalIgnoreCase)));
                    }
                    catch (InvalidOperationException ex)
                    {
                        results.Add(new XElement("Error", ex.Message));
                    }
                }
                Save();
                Reply(context, 200, "text/xml; charset=utf-8", results.ToString());
            }
            else
            {
                Reply(context, 404, "text/plain", "404 Not Found");
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        #region Mailboxes

        private static void Save()
        {
            _store.Save(Path.Combine(_root, "mailboxes.xml"));
        }

        /// <summary>
        /// The mailbox of a logon name, alias, display name, UPN or address ("DOMAIN\" ignored).
        /// </summary>
        private static XElement FindMailbox(string identity)
        {
            identity = identity.Substring(identity.IndexOf('\\') + 1);
            return _store.Root.Elements("Mailbox").FirstOrDefault(m => new[] { "name", "alias", "upn", "address" }
                .Any(a => String.Equals((string)m.Attribute(a), identity, StringComparison.OrdinalIgnoreCase)));
        }

        private static XElement Logon(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
                return null;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            XElement mailbox = pair.Length == 2 ? FindMailbox(pair[0]) : null;
            return mailbox != null && (string)mailbox.Attribute("password") == pair[1] ? mailbox : null;
        }

        private static bool IsAdmin(XElement mailbox)
        {
            return (string)mailbox.Attribute("admin") == "true";
        }

        private static XElement NewMailbox(string name, string upn, string alias, string password, string database)
        {
            var mailbox = new XElement("Mailbox", new XAttribute("name", name), new XAttribute("alias", alias), new XAttribute("upn", upn),
                new XAttribute("address", upn), new XAttribute("guid", Guid.NewGuid().ToString()), new XAttribute("password", password),
                new XAttribute("database", database));
            _store.Root.Add(mailbox);
            string root = Path.Combine(_root, upn);
            foreach (string[] folder in DefaultFolders)
            {
                Directory.CreateDirectory(Path.Combine(root, folder[1]));
                SetClass(Path.Combine(root, folder[1]), folder[2]);
            }
            return mailbox;
        }

        #endregion

        #region Management shell

        private static IEnumerable<XElement> Cmdlet(XElement user, string name, Dictionary<string, string> parameters)
        {
            if (!IsAdmin(user) && name != "Get-Mailbox")
                throw new InvalidOperationException("The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            string identity;
            parameters.TryGetValue("Identity", out identity);
            switch (name)
            {
                case "Get-Mailbox":
                    IEnumerable<XElement> mailboxes = IsAdmin(user) ? _store.Root.Elements("Mailbox") : new[] { user };
                    if (identity != null)
                    {
                        mailboxes = mailboxes.Where(m => m == FindMailbox(identity)).ToList();
                        if (!mailboxes.Any())
                            throw new InvalidOperationException("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
                    }
                    return mailboxes.Select(MailboxObject).ToList();
                case "New-Mailbox":
                    return NewMailboxCmdlet(parameters);
                case "Get-MailboxDatabase":
                    IEnumerable<XElement> databases = _store.Root.Elements("Database")
                        .Where(d => identity == null || String.Equals((string)d.Attribute("name"), identity, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (!databases.Any())
                        throw new InvalidOperationException("Couldn't find database \"" + identity + "\". Make sure you have typed it correctly.");
                    return databases.Select(d => PSObject(
                        Property("Name", (string)d.Attribute("name")),
                        Property("Server", Environment.MachineName),
                        parameters.ContainsKey("Status") ? Property("Mounted", (string)d.Attribute("mounted") == "true" ? "True" : "False", "Boolean")
                            : new XElement("Property", new XAttribute("name", "Mounted"), new XAttribute("nil", "true")))).ToList();
                default:
                    throw new InvalidOperationException("The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            }
        }

        private static IEnumerable<XElement> NewMailboxCmdlet(Dictionary<string, string> parameters)
        {
            string[] missing = new[] { "Name", "UserPrincipalName", "Password" }.Where(p => !parameters.ContainsKey(p)).ToArray();
            if (missing.Length > 0)
                throw new InvalidOperationException("Cannot process command because of one or more missing mandatory parameters: " + String.Join(" ", missing) + ".");
            string name = parameters["Name"];
            string upn = parameters["UserPrincipalName"];
            string alias;
            if (!parameters.TryGetValue("Alias", out alias))
                alias = upn.Split('@')[0];
            string database;
            // Without a Database parameter, the first Database element is always used; Exchange
            // instead picks a database through its automatic mailbox distribution.
            if (!parameters.TryGetValue("Database", out database))
                database = (string)_store.Root.Element("Database").Attribute("name");
            if (!_store.Root.Elements("Database").Any(d => String.Equals((string)d.Attribute("name"), database, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("Couldn't find database \"" + database + "\". Make sure you have typed it correctly.");
            if (!upn.Contains("@"))
                throw new InvalidOperationException("The user principal name \"" + upn + "\" isn't valid: it must have the form user@domain.");
            foreach (XElement other in _store.Root.Elements("Mailbox"))
            {
                if (String.Equals((string)other.Attribute("upn"), upn, StringComparison.OrdinalIgnoreCase)
                    || String.Equals((string)other.Attribute("address"), upn, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("The user principal name \"" + upn + "\" is already used. Please choose another logon name.");
                if (String.Equals((string)other.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("The name \"" + name + "\" is already being used. Please try another name.");
                if (String.Equals((string)other.Attribute("alias"), alias, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("The alias \"" + alias + "\" is already being used by another recipient.");
            }
            return new[] { MailboxObject(NewMailbox(name, upn, alias, parameters["Password"], database)) };
        }

        private static XElement MailboxObject(XElement mailbox)
        {
            return PSObject(Property("Name", (string)mailbox.Attribute("name")), Property("Alias", (string)mailbox.Attribute("alias")),
                Property("UserPrincipalName", (string)mailbox.Attribute("upn")), Property("PrimarySmtpAddress", (string)mailbox.Attribute("address")),
                Property("ExchangeGuid", (string)mailbox.Attribute("guid"), "Guid"), Property("Database", (string)mailbox.Attribute("database")));
        }

        private static XElement PSObject(params XElement[] properties)
        {
            return new XElement("Object", properties);
        }

        private static XElement Property(string name, string value, string type = null)
        {
            return new XElement("Property", new XAttribute("name", name), type == null ? null : new XAttribute("type", type), value);
        }

        #endregion

        #region Exchange Web Services

        private class EwsError : Exception
        {
            public readonly string Code;

            public EwsError(string code, string message) : base(message)
            {
                Code = code;
            }
        }

        private static void Ews(HttpListenerContext context, XElement user, XElement envelope)
        {
            XElement operation = envelope.Element(S + "Body").Elements().First();
            XElement sid = envelope.Descendants(T + "ConnectingSID").FirstOrDefault();
            XElement mailbox = user;
            if (sid != null)
            {
                // The first child's text is matched only against name, alias, UPN and address. A
                // ConnectingSID given as a SecurityIdentifier therefore finds no mailbox here,
                // while Exchange accepts a SID.
                mailbox = FindMailbox(sid.Elements().First().Value);
                if (mailbox == null)
                {
                    Fault(context, "ErrorNonExistentMailbox", "The SMTP address has no mailbox associated with it.");
                    return;
                }
                if (mailbox != user && !IsAdmin(user))
                {
                    Fault(context, "ErrorImpersonateUserDenied", "The account does not have permission to impersonate the requested user.");
                    return;
                }
            }
            XElement database = _store.Root.Elements("Database").First(d => (string)d.Attribute("name") == (string)mailbox.Attribute("database"));
            if ((string)database.Attribute("mounted") != "true")
            {
                Fault(context, "ErrorMailboxStoreUnavailable", "The mailbox database is temporarily unavailable.");
                return;
            }

            string name = operation.Name.LocalName;
            var messages = new List<XElement>();
            switch (name)
            {
                case "GetFolder":
                    foreach (XElement id in operation.Element(M + "FolderIds").Elements())
                        messages.Add(Message(name, M + "Folders", () => FolderElement(Folder(user, mailbox, id))));
                    break;
                case "FindFolder":
                    foreach (XElement id in operation.Element(M + "ParentFolderIds").Elements())
                        messages.Add(Message(name, M + "RootFolder", () => FindFolders(Folder(user, mailbox, id))));
                    break;
                case "CreateFolder":
                    string parent = Folder(user, mailbox, operation.Element(M + "ParentFolderId").Elements().First());
                    foreach (XElement folder in operation.Element(M + "Folders").Elements())
                        messages.Add(Message(name, M + "Folders", () => CreateFolder(parent, folder)));
                    break;
                case "UpdateFolder":
                    foreach (XElement change in operation.Element(M + "FolderChanges").Elements())
                        messages.Add(Message(name, M + "Folders", () => RenameFolder(Folder(user, mailbox, change.Elements().First()),
                            change.Descendants(T + "DisplayName").Single())));
                    break;
                case "DeleteFolder":
                    foreach (XElement id in operation.Element(M + "FolderIds").Elements())
                        messages.Add(Message(name, null, () => DeleteFolder(Folder(user, mailbox, id))));
                    break;
                case "CreateItem":
                    string target = Folder(user, mailbox, operation.Element(M + "SavedItemFolderId").Elements().First());
                    foreach (XElement item in operation.Element(M + "Items").Elements())
                        messages.Add(Message(name, M + "Items", () => CreateItem(target, item)));
                    break;
                default:
                    Fault(context, "ErrorInvalidRequest", "The request is invalid: " + name + " is not supported.");
                    return;
            }
            var response = new XElement(S + "Envelope",
                new XElement(S + "Header", new XElement(T + "ServerVersionInfo", new XAttribute("MajorVersion", 15), new XAttribute("MinorVersion", 1),
                    new XAttribute("MajorBuildNumber", 2507), new XAttribute("MinorBuildNumber", 6), new XAttribute("Version", "V2017_07_11"))),
                new XElement(S + "Body", new XElement(M + (name + "Response"), new XElement(M + "ResponseMessages", messages))));
            Reply(context, 200, "text/xml; charset=utf-8", response.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// The response message of one operation's result; a refusal (EwsError) becomes an Error message.
        /// </summary>
        private static XElement Message(string operation, XName payloadName, Func<object> payload)
        {
            var message = new XElement(M + (operation + "ResponseMessage"));
            try
            {
                object content = payload();
                message.Add(new XAttribute("ResponseClass", "Success"), new XElement(M + "ResponseCode", "NoError"),
                    payloadName == M + "RootFolder" || payloadName == null ? content : new XElement(payloadName, content));
            }
            catch (EwsError error)
            {
                message.Add(new XAttribute("ResponseClass", "Error"), new XElement(M + "MessageText", error.Message),
                    new XElement(M + "ResponseCode", error.Code), new XElement(M + "DescriptiveLinkKey", 0));
            }
            return message;
        }

        private static void Fault(HttpListenerContext context, string code, string text)
        {
            var fault = new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S), new XElement(S + "Body", new XElement(S + "Fault",
                new XElement("faultcode", "s:Client"), new XElement("faultstring", text),
                new XElement("detail", new XElement(M + "ResponseCode", code), new XElement(M + "Message", text)))));
            Reply(context, 500, "text/xml; charset=utf-8", fault.ToString(SaveOptions.DisableFormatting));
        }

        #endregion

        #region Folders and items

        /// <summary>
        /// The directory of a folder id (FolderId or DistinguishedFolderId, of the mailbox or one the user may open).
        /// </summary>
        private static string Folder(XElement user, XElement mailbox, XElement id)
        {
            string path;
            if (id.Name == T + "DistinguishedFolderId")
            {
                XElement other = id.Element(T + "Mailbox");
                if (other != null)
                {
                    mailbox = FindMailbox(other.Element(T + "EmailAddress").Value);
                    if (mailbox == null || (mailbox != user && !IsAdmin(user)))
                        throw new EwsError("ErrorAccessDenied", "Access is denied. Check credentials and try again.");
                }
                string distinguished = (string)id.Attribute("Id");
                string[] folder = DefaultFolders.FirstOrDefault(f => f[0] == distinguished);
                // Only msgfolderroot and the ids in DefaultFolders are known here. Other
                // distinguished ids that Exchange supports, such as root or searchfolders, give
                // ErrorFolderNotFound.
                if (distinguished != "msgfolderroot" && folder == null)
                    throw new EwsError("ErrorFolderNotFound", "The specified folder could not be found in the store.");
                path = Path.Combine(_root, (string)mailbox.Attribute("address"), folder == null ? "" : folder[1]);
            }
            else
            {
                try
                {
                    path = Path.Combine(_root, Encoding.UTF8.GetString(Convert.FromBase64String((string)id.Attribute("Id"))));
                }
                catch (FormatException)
                {
                    throw new EwsError("ErrorInvalidIdMalformed", "Id is malformed.");
                }
                string owner = path.Substring(_root.Length + 1).Split(Path.DirectorySeparatorChar)[0];
                if (!String.Equals(owner, (string)mailbox.Attribute("address"), StringComparison.OrdinalIgnoreCase) && !IsAdmin(user))
                    throw new EwsError("ErrorAccessDenied", "Access is denied. Check credentials and try again.");
            }
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (!path.StartsWith(_root + Path.DirectorySeparatorChar) || !Directory.Exists(path))
                throw new EwsError("ErrorFolderNotFound", "The specified folder could not be found in the store.");
            return path;
        }

        private static string FolderClass(string path)
        {
            string file = Path.Combine(path, ".class");
            return File.Exists(file) ? File.ReadAllText(file) : "IPF.Note";
        }

        private static void SetClass(string path, string folderClass)
        {
            if (!String.IsNullOrEmpty(folderClass) && folderClass != "IPF.Note")
                File.WriteAllText(Path.Combine(path, ".class"), folderClass);
        }

        private static XAttribute[] IdAttributes(string path)
        {
            string relative = path.Substring(_root.Length + 1);
            // ChangeKey is always "0", and Id is the Base64 of the relative path, so renaming a
            // folder changes its Id. Exchange keeps a folder's Id across renames and issues a new
            // ChangeKey after each change.
            return new[] { new XAttribute("Id", Convert.ToBase64String(Encoding.UTF8.GetBytes(relative))), new XAttribute("ChangeKey", "0") };
        }

        private static XElement FolderElement(string path)
        {
            string folderClass = FolderClass(path);
            string element = folderClass == "IPF.Appointment" ? "CalendarFolder" : folderClass == "IPF.Contact" ? "ContactsFolder"
                : folderClass == "IPF.Task" ? "TasksFolder" : "Folder";
            bool root = Path.GetDirectoryName(path) == _root;
            // UnreadCount is always 0 here, whereas Exchange reports the folder's unread items.
            return new XElement(T + element,
                new XElement(T + "FolderId", IdAttributes(path)),
                root ? null : new XElement(T + "ParentFolderId", IdAttributes(Path.GetDirectoryName(path))),
                new XElement(T + "FolderClass", folderClass),
                new XElement(T + "DisplayName", root ? "Top of Information Store" : Path.GetFileName(path)),
                new XElement(T + "TotalCount", Directory.GetFiles(path, "*.xml").Length),
                new XElement(T + "ChildFolderCount", Directory.GetDirectories(path).Length),
                element == "Folder" || element == "TasksFolder" ? new XElement(T + "UnreadCount", 0) : null);
        }

        /// <summary>
        /// The request's Traversal and paging are not read, so all direct subfolders are listed and
        /// nothing deeper. Exchange also returns deeper descendants for Deep traversal and honours
        /// the requested page view.
        /// </summary>
        private static XElement FindFolders(string path)
        {
            XElement[] folders = Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal).Select(FolderElement).ToArray();
            return new XElement(M + "RootFolder", new XAttribute("TotalItemsInView", folders.Length), new XAttribute("IncludesLastItemInRange", "true"),
                new XElement(T + "Folders", folders));
        }

        private static XElement CreateFolder(string parent, XElement folder)
        {
            string path = NewFolderPath(parent, (string)folder.Element(T + "DisplayName"));
            Directory.CreateDirectory(path);
            SetClass(path, (string)folder.Element(T + "FolderClass"));
            return new XElement(folder.Name, new XElement(T + "FolderId", IdAttributes(path)));
        }

        private static string NewFolderPath(string parent, string name)
        {
            if (String.IsNullOrWhiteSpace(name) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 || name == "." || name == "..")
                throw new EwsError("ErrorInvalidRequest", "The folder name is not valid.");
            string path = Path.Combine(parent, name);
            if (Directory.Exists(path))
                throw new EwsError("ErrorFolderExists", "A folder with the specified name already exists.");
            return path;
        }

        /// <summary>
        /// A mailbox's root and its default folders can't be renamed or deleted.
        /// </summary>
        private static void CheckNotDistinguished(string path)
        {
            string parent = Path.GetDirectoryName(path);
            if (parent == _root || Path.GetDirectoryName(parent) == _root && DefaultFolders.Any(f => f[1] == Path.GetFileName(path)))
                throw new EwsError("ErrorDeleteDistinguishedFolder", "Distinguished folders cannot be deleted or renamed.");
        }

        /// <summary>
        /// The folder's directory takes the name (the SetFolderField's DisplayName); its id follows its new path.
        /// </summary>
        private static XElement RenameFolder(string path, XElement name)
        {
            CheckNotDistinguished(path);
            string renamed = NewFolderPath(Path.GetDirectoryName(path), name.Value);
            Directory.Move(path, renamed);
            return new XElement(T + "Folder", new XElement(T + "FolderId", IdAttributes(renamed)));
        }

        /// <summary>
        /// DeleteType is not read, and the directory is removed at once with everything in it.
        /// Exchange moves the folder to Deleted Items when MoveToDeletedItems is requested.
        /// </summary>
        private static XElement DeleteFolder(string path)
        {
            CheckNotDistinguished(path);
            Directory.Delete(path, true);
            return null;
        }

        /// <summary>
        /// Saves the item after checking its extended properties' values against their types.
        /// </summary>
        private static XElement CreateItem(string folder, XElement item)
        {
            foreach (XElement property in item.Elements(T + "ExtendedProperty"))
            {
                string type = (string)property.Element(T + "ExtendedFieldURI").Attribute("PropertyType");
                string value = (string)property.Element(T + "Value");
                // A multivalued property sends its values in a Values element and has no Value, so
                // it is refused here, while Exchange accepts multivalued extended properties.
                if (value == null || !ValidValue(type, value))
                    throw new EwsError("ErrorInvalidExtendedPropertyValue", "The extended property value '" + value + "' is invalid for the type " + type + ".");
            }
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xml");
            new XDocument(item).Save(file);
            return new XElement(item.Name, new XElement(T + "ItemId", IdAttributes(file)));
        }

        private static bool ValidValue(string type, string value)
        {
            try
            {
                switch (type)
                {
                    case "Integer":
                    case "Short":
                    case "Long":
                        long.Parse(value);
                        break;
                    case "Boolean":
                        XmlConvert.ToBoolean(value);
                        break;
                    case "SystemTime":
                        XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
                        break;
                    case "Binary":
                        Convert.FromBase64String(value);
                        break;
                    case "Double":
                    case "Float":
                    case "Currency":
                        XmlConvert.ToDouble(value);
                        break;
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        #endregion
    }
}
