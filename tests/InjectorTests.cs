/*
 * Runs the injector made by InjectorFactory against an ExchangeStandIn server process that all
 * tests of the class share, then reads created items back from the server's data folder as XML
 * files. Tests connect with the administrator account and walk nodes by name through Connect and
 * GetSubLayer. They pass a folder node's Description to the create, rename and remove calls.
 * ReadBack and Field turn stored items into values to compare, Sample loads item XML from the
 * output folder, and reflection reaches types and methods looked up by name. The server and its
 * data outlive each test, so items one test creates stay visible to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector;
using injector.ExchangeWebServices;
using injector.eswrapper;
using injector.eswrapper.LZFU;
using injector.sqlwrapper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Exchange injector (part 003), as the program creates it, against the Exchange stand-in
    /// (stubs/ExchangeServer) started once for these tests on 127.0.0.1 and a free port, with a new data folder.
    /// Created items are read back from the stand-in's folder.
    /// </summary>
    public class InjectorTests : IClassFixture<InjectorTests.ExchangeStandIn>
    {
        #region Stand-in

        /// <summary>
        /// xUnit creates one instance for the whole class and disposes it after the last test. It
        /// owns the server process and a data folder named with a fresh GUID, so separate runs
        /// never share stored items.
        /// </summary>
        public class ExchangeStandIn : IDisposable
        {
            public const string Admin = "administrator@contoso.example";
            public const string Password = "Passw0rd";
            public readonly string Data = Path.Combine(Path.GetTempPath(), "exchange-test-" + Guid.NewGuid().ToString("N"));
            public readonly int Port;
            private readonly int _pid;

            public ExchangeStandIn()
            {
                Port = ProductFixture.FreePort();
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeServer.exe");
                // The server runs under mono and takes its port, data folder and administrator
                // credentials as command-line arguments.
                var start = new ProcessStartInfo("mono", String.Format("\"{0}\" {1} \"{2}\" {3} {4}", exe, Port, Data, Admin, Password))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                Process server = Process.Start(start);
                // Only the id is kept; Dispose looks the process up again by it.
                _pid = server.Id;
                // Blocks until the server prints its first line, which the fixture takes as the
                // sign that it is ready for requests; standard output is redirected so that this
                // read is possible.
                server.StandardOutput.ReadLine();
            }

            public string AdminGuid
            {
                // Reads the guid attribute of the first Mailbox element in the server's
                // mailboxes.xml, which these tests use as the administrator's mailbox.
                get { return (string)XElement.Load(Path.Combine(Data, "mailboxes.xml")).Element("Mailbox").Attribute("guid"); }
            }

            public void Dispose()
            {
                Process.GetProcessById(_pid).Kill();
                Directory.Delete(Data, true);
            }
        }

        #endregion

        /// <summary>
        /// Namespace of the element names in stored item files; ReadBack and Field prefix every
        /// lookup with it.
        /// </summary>
        private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
        private readonly ExchangeStandIn _server;
        private readonly ESWrapper _injector;

        /// <summary>
        /// xUnit builds a new test-class instance for each test, so each test gets its own injector
        /// and event handlers while the server fixture is shared.
        /// </summary>
        public InjectorTests(ExchangeStandIn server)
        {
            _server = server;
            // Only the port is fixed in these URLs; the host part stays a {0} format placeholder.
            var settings = new List<InitParam>
            {
                new InitParam { Key = "EwsUrl", Value = "http://{0}:" + server.Port + "/EWS/Exchange.asmx" },
                new InitParam { Key = "PowerShellUrl", Value = "http://{0}:" + server.Port + "/PowerShell/" }
            };
            // The cast throws if the factory returns another injector type, and the tests call
            // ESWrapper members on the result directly.
            _injector = (ESWrapper)InjectorFactory.CreateInjector(settings, 0);
        }

        #region Helpers

        /// <summary>
        /// The default is the administrator's password; passing another one lets a test provoke a
        /// refused login.
        /// </summary>
        private static ConnectionParameters Account(string password = ExchangeStandIn.Password)
        {
            return new ConnectionParameters { domain = "127.0.0.1", username = ExchangeStandIn.Admin, password = password };
        }

        private NodeInfo Mailbox()
        {
            // Connects anew on each call; Single throws unless exactly one root node is named
            // administrator.
            return _injector.Connect(Account()).RootNodes.Single(n => n.Name == "administrator");
        }

        private NodeInfo Folder(NodeInfo parent, string name)
        {
            // Lists the children of the parent node; Single throws when the name is missing or
            // repeated.
            return _injector.GetSubLayer(parent.Description).Single(n => n.Name == name);
        }

        private static SecureString Secure(string text)
        {
            // PSCredential and the New-Mailbox Password parameter both take a SecureString, which
            // is filled here one character at a time.
            var secure = new SecureString();
            foreach (char c in text)
                secure.AppendChar(c);
            return secure;
        }

        /// <summary>
        /// A second, ordinary account, created through the management shell.
        /// </summary>
        private void NewMailbox(string name, string logon, string password)
        {
            // Connects to the server's management endpoint over WS-Management, using the
            // injector's shell URI and the administrator's credentials.
            var shell = new WSManConnectionInfo(new Uri("http://127.0.0.1:" + _server.Port + "/PowerShell/"), ESWrapper.ExchangeShellUri,
                new PSCredential(ExchangeStandIn.Admin, Secure(ExchangeStandIn.Password)));
            using (Runspace runspace = RunspaceFactory.CreateRunspace(shell))
            using (PowerShell powerShell = PowerShell.Create())
            {
                // The runspace is opened before it is attached, so the command below runs remotely
                // through it.
                runspace.Open();
                powerShell.Runspace = runspace;
                powerShell.AddCommand("New-Mailbox").AddParameter("Name", name).AddParameter("UserPrincipalName", logon)
                    .AddParameter("Password", Secure(password)).Invoke();
                // A failed mailbox creation stops the test here rather than showing up later as a
                // failed connect.
                Assert.False(powerShell.HadErrors);
            }
        }

        private static string Sample(string name)
        {
            // Samples are files under data/injector in the test output folder.
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "injector", name));
        }

        /// <summary>
        /// The item of the subject as the stand-in keeps it in the administrator's folder of the path.
        /// </summary>
        private XElement ReadBack(string folder, string subject)
        {
            // Each stored item is one XML file in the folder under the administrator's data
            // directory, and the folder argument may be a path such as Inbox/Projects. Single
            // fails unless exactly one item has the subject, so tests that create several items in
            // one folder give them different subjects.
            return Directory.GetFiles(Path.Combine(_server.Data, ExchangeStandIn.Admin, folder), "*.xml")
                .Select(f => XElement.Load(f)).Single(i => (string)i.Element(T + "Subject") == subject);
        }

        /// <summary>
        /// A field of the item: a path of element names, or "#id" for the value of an extended property.
        /// </summary>
        private static string Field(XElement item, string path)
        {
            if (path.StartsWith("#"))
            {
                // Matches the text after '#' against either the PropertyId or the PropertyTag
                // attribute, so "#35584" and "#0x1009" both work; Single requires exactly one
                // matching property.
                return item.Elements(T + "ExtendedProperty").Where(p =>
                        (string)p.Element(T + "ExtendedFieldURI").Attribute("PropertyId") == path.Substring(1)
                        || (string)p.Element(T + "ExtendedFieldURI").Attribute("PropertyTag") == path.Substring(1))
                    .Select(p => (string)p.Element(T + "Value")).Single();
            }
            // Walks one child element per path step, so "From/Mailbox/EmailAddress" reads
            // item/From/Mailbox/EmailAddress. A missing step yields null, and the Value call then
            // throws.
            return path.Split('/').Aggregate(item, (e, name) => e.Element(T + name)).Value;
        }

        #endregion

        [Fact]
        public void ConnectListsTheMailboxesAndTheirFolders()
        {
            ConnectionNodes nodes = _injector.Connect(Account());
            // The first root node is the server, named after the connection's domain, and its
            // children include the mailbox node found below.
            Assert.Equal("127.0.0.1", nodes.RootNodes[0].Name);
            NodeInfo mailbox = nodes.RootNodes.Single(n => n.Name == "administrator");
            Assert.Contains(_injector.GetSubLayer(nodes.RootNodes[0].Description), n => n.Description == mailbox.Description);

            List<NodeInfo> folders = _injector.GetSubLayer(mailbox.Description);
            // GetSubCnt gives the count without the list. Folders made by other tests sit below
            // Inbox or Journal, not directly under the mailbox.
            Assert.Equal(11, _injector.GetSubCnt(mailbox.Description));
            Assert.Contains(folders, f => f.Name == "Inbox" && f.IconId == (int)IconID.Folder);
            Assert.Contains(folders, f => f.Name == "Calendar" && f.IconId == (int)IconID.Calendar);

            // A folder node keeps the connection it came from, so GetServerInfo returns the
            // domain, user name and password that were given to Connect.
            ServerInfo server = _injector.GetServerInfo(folders[0].Description);
            Assert.Equal(new[] { "127.0.0.1", ExchangeStandIn.Admin, ExchangeStandIn.Password }, new[] { server.Domain, server.UserName, server.Password });
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithItsHttpStatus()
        {
            // A refused login is wrapped in EswException; its message carries the HTTP status and
            // its inner exception is the WebException.
            var ex = Assert.Throws<EswException>(() => _injector.Connect(Account("wrong")));
            Assert.Contains("401", ex.Message);
            Assert.IsType<WebException>(ex.InnerException);
        }

        [Fact]
        public void MessageWithAttachmentAndRtfBodyIsCreatedInTheChosenFolder()
        {
            NodeInfo inbox = Folder(Mailbox(), "Inbox");
            ObjId reportedFolder = null;
            // OnGetItem receives the created item and its folder; the handler keeps the folder for
            // the check below.
            _injector.OnGetItem += (item, folder) => reportedFolder = folder;

            // With the last argument false the item goes into the node passed; the standard export
            // test sets it to true.
            ItemInfo created = _injector.CreateItemInFolder(inbox.Description, Sample("message.xml"), false, false);

            Assert.Equal("Quarterly report", created.Name);
            Assert.True(reportedFolder == inbox.Description);
            XElement message = ReadBack("Inbox", "Quarterly report");
            Assert.Equal("Message", message.Name.LocalName);
            Assert.Equal("anna@contoso.example", Field(message, "From/Mailbox/EmailAddress"));
            Assert.Equal("High", Field(message, "Importance"));
            XElement attachment = message.Element(T + "Attachments").Element(T + "FileAttachment");
            Assert.Equal("report.txt", Field(attachment, "Name"));
            // Attachment content is stored as base64 of the file's bytes.
            Assert.Equal("Revenue Q1: 42\n", Encoding.ASCII.GetString(Convert.FromBase64String(Field(attachment, "Content"))));
            // The RTF body is kept compressed in an extended property and is expanded with
            // LZFu.decode.
            byte[] rtf = LZFu.decode(Convert.FromBase64String(Field(message, "#0x1009")));
            Assert.Equal("{\\rtf1\\ansi\\ansicpg1252\\pard Please find the report attached.}\r\n", Encoding.ASCII.GetString(rtf));

            // Text that loads only once cleaned (a control character), with a character reference of three hex digits.
            _injector.CreateItemInFolder(inbox.Description, Sample("message.xml").Replace("<Subject>Quarterly report", "<Subject>\u0001Quarterly report &#x41A;"), false, false);
            // The stored subject has lost the control character and holds U+041A where the
            // reference stood.
            Assert.Equal("Quarterly report \u041A", Field(ReadBack("Inbox", "Quarterly report \u041A"), "Subject"));
        }

        /// <summary>
        /// A live contact written back as the engine's item XML (XmlCreator) on a machine of another culture, then
        /// created again on one whose time separator is '.': its dates come back as they were.
        /// </summary>
        [Fact]
        public void AContactWrittenAsXmlUnderAnotherCultureIsCreatedWithItsDates()
        {
            var contact = new ContactItemType
            {
                Subject = "Carla Diaz",
                Birthday = new DateTime(1985, 3, 4),
                BirthdaySpecified = true,
                WeddingAnniversary = new DateTime(2010, 6, 19),
                WeddingAnniversarySpecified = true,
                DateTimeSent = new DateTime(2024, 2, 5, 16, 30, 0),
                ReminderDueBy = new DateTime(2024, 2, 7, 9, 0, 0),
                ReminderDueBySpecified = true
            };
            // XmlCreator is looked up by name in the injector's assembly, and its CreateXml is
            // called through reflection with null as the second argument.
            Type creator = typeof(ESWrapper).Assembly.GetType("injector.eswrapper.xmlparser.XmlCreator");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The item XML is written under one culture and read back under another, so dates
                // must be written and parsed the same way regardless of culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                string xml = (string)creator.GetMethod("CreateXml").Invoke(Activator.CreateInstance(creator), new object[] { contact, null });
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
                _injector.CreateItemInFolder(Folder(Mailbox(), "Contacts").Description, xml, false, false);
            }
            finally
            {
                // Restored in finally so that later tests running on the same thread keep the
                // original culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            XElement item = ReadBack("Contacts", "Carla Diaz");
            // Birthday, anniversary and reminder come back without a zone; the sent time, read
            // from extended property #0x0039, comes back in UTC with a Z suffix.
            Assert.Equal(new[] { "1985-03-04T00:00:00", "2010-06-19T00:00:00", "2024-02-05T16:30:00Z", "2024-02-07T09:00:00" },
                new[] { Field(item, "Birthday"), Field(item, "WeddingAnniversary"), Field(item, "#0x0039"), Field(item, "ReminderDueBy") });
        }

        [Theory]
        [InlineData("contact.xml", "Contacts", "Contact", "PhoneNumbers/Entry", "+49 170 1234567")]
        [InlineData("distlist.xml", "Contacts", "DistributionList", "Members/Member/Mailbox/EmailAddress", "anna@contoso.example")]
        [InlineData("meeting.xml", "Calendar", "Message", "#33288", "Room 4")]
        [InlineData("post.xml", "Inbox", "PostItem", "From/Mailbox/EmailAddress", "ben@contoso.example")]
        [InlineData("report.xml", "Inbox", "Message", "ItemClass", "REPORT.IPM.Note.NDR")]
        [InlineData("stickynote.xml", "Notes", "Item", "#35584", "3")]
        public void EachItemKindIsCreatedWithItsFields(string sample, string folder, string element, string field, string value)
        {
            string xml = Sample(sample);
            // The subject is taken from the sample's CommonProps element so that ReadBack can find
            // the stored item.
            string subject = XElement.Parse(xml).Element("CommonProps").Element("Subject").Value;

            _injector.CreateItemInFolder(Folder(Mailbox(), folder).Description, xml, false, false);

            XElement item = ReadBack(folder, subject);
            // Each sample's kind is checked through the stored element's name, then through one
            // field typical of that kind.
            Assert.Equal(element, item.Name.LocalName);
            Assert.Equal(value, Field(item, field));
        }

        [Fact]
        public void AFolderIsCreatedWithItsPathOnce()
        {
            NodeInfo mailbox = Mailbox();
            var created = new List<string>();
            // Collects the names of the folders that the injector reports as newly created.
            _injector.OnFolderCreate += (folder, parent) => created.Add(folder.Name);
            const string xml = "<Item><ItemPath>Inbox/Archive/2024</ItemPath><FolderClass>IPF.Contact</FolderClass></Item>";

            // Called twice with the same path. The first call creates Archive and 2024 under the
            // existing Inbox, and the second finds them and creates nothing, so the list holds two
            // names and Archive has one child.
            _injector.CreateFolderOriginal(mailbox.Description, xml);
            _injector.CreateFolderOriginal(mailbox.Description, xml);

            Assert.Equal(new[] { "Archive", "2024" }, created);
            NodeInfo archive = Folder(Folder(mailbox, "Inbox"), "Archive");
            Assert.Equal(1, _injector.GetSubCnt(archive.Description));
            // FolderClass IPF.Contact gives the last folder of the path the contact icon.
            Assert.Equal((int)IconID.Contact, Folder(archive, "2024").IconId);
        }

        [Fact]
        public void AFolderIsCreatedRenamedAndRemovedOnTheServer()
        {
            NodeInfo journal = Folder(Mailbox(), "Journal");
            // Subfolders of Journal appear as directories in the administrator's data folder, and
            // the checks below read that folder directly.
            string folders = Path.Combine(_server.Data, ExchangeStandIn.Admin, "Journal");
            _injector.CreateFolderOriginal(journal.Description, "<Item><ItemPath>2023</ItemPath></Item>");
            // The node's ObjId is kept to show that a rename does not change it.
            ObjId created = Folder(journal, "2023").Description;

            _injector.RenameFolder(created, "2024");
            Assert.Equal(new[] { "2024" }, Directory.GetDirectories(folders).Select(Path.GetFileName));
            Assert.Equal(created, Folder(journal, "2024").Description);
            // Renaming the Journal folder itself is refused with EswEditFolderException.
            Assert.Throws<EswEditFolderException>(() => _injector.RenameFolder(journal.Description, "Diary"));

            _injector.RemoveFolder(created);
            Assert.Empty(Directory.GetDirectories(folders));
            // Removal clears both the directory and the node list.
            Assert.Empty(_injector.GetSubLayer(journal.Description));
        }

        [Fact]
        public void StandardExportPutsTheItemIntoItsPathInTheMailboxOfTheGuid()
        {
            ConnectionParameters parameters = Account();
            parameters.guid = Guid.NewGuid().ToString();
            // With a GUID that matches no mailbox, Connect returns null instead of throwing.
            Assert.Null(_injector.Connect(parameters));

            // The administrator's real GUID, together with the account as sourceName, makes the
            // connect target that mailbox.
            parameters.guid = _server.AdminGuid;
            parameters.sourceName = ExchangeStandIn.Admin;
            ConnectionNodes nodes = _injector.Connect(parameters);
            // With the last argument true, the item is not placed in the root node passed but ends
            // up in Inbox/Projects.
            _injector.CreateItemInFolder(nodes.RootNodes[0].Description, Sample("message.xml"), false, true);

            Assert.Equal("Quarterly report", Field(ReadBack("Inbox/Projects", "Quarterly report"), "Subject"));
        }

        [Fact]
        public void ItemsTheParserOrTheServerRefuseGiveEswBadItemException()
        {
            NodeInfo mailbox = Mailbox();
            ObjId notes = Folder(mailbox, "Notes").Description;

            // XML cut off mid-element is refused by the parser.
            Assert.Throws<EswBadItemException>(() => _injector.CreateItemInFolder(notes, "<Item><CommonProps><Subject>cut off", false, false));
            // An Importance value outside the accepted ones is refused.
            Assert.Throws<EswBadItemException>(() => _injector.CreateItemInFolder(notes, Sample("message.xml").Replace(">High<", ">Urgent<"), false, false));
            // A non-numeric value where the sample holds 3 is refused as well.
            Assert.Throws<EswBadItemException>(() => _injector.CreateItemInFolder(notes, Sample("stickynote.xml").Replace(">3<", ">yellow<"), false, false));
            // An item aimed at the mailbox node itself rather than a folder gives
            // EswExportToMailboxRootException.
            Assert.Throws<EswExportToMailboxRootException>(() => _injector.CreateItemInFolder(mailbox.Description, Sample("post.xml"), false, false));
        }

        [Fact]
        public void AnAccountWithoutImpersonationRightsReachesOnlyItsOwnMailbox()
        {
            NewMailbox("Ben Kuhn", "ben@contoso.example", "B3n-pass");
            // The new account asks for the administrator's mailbox through sourceName.
            var parameters = new ConnectionParameters { domain = "127.0.0.1", username = "ben@contoso.example", password = "B3n-pass", sourceName = ExchangeStandIn.Admin };

            // Without impersonation rights that connect yields null. Dropping sourceName connects
            // to the account's own mailbox, which is listed under its display name.
            Assert.Null(_injector.Connect(parameters));
            parameters.sourceName = null;
            Assert.Equal(new[] { "127.0.0.1", "Ben Kuhn" }, _injector.Connect(parameters).RootNodes.Select(n => n.Name));
        }

        [Fact]
        public void DiagnosticsReportTheConnectionAndWhereTheyStopped()
        {
            Mailbox();
            ConnectionParameters parameters = Account();
            parameters.guid = _server.AdminGuid;
            parameters.sourceName = ExchangeStandIn.Admin;

            List<string> report = _injector.GetDiagnostics(parameters);

            // Report lines are resource tokens in the @@key|argument@@ form that ParseString fills
            // in; index 0 is not checked.
            Assert.Equal("@@ESDiagnostics/MailboxGUIDText|" + parameters.guid + "@@", report[1]);
            Assert.Equal("@@ESDiagnostics/ADConnectionText@@@@ESDiagnostics/OkMsg@@", report[2]);
            Assert.Equal("@@ESDiagnostics/DomainControllerFoundInADParamText|127.0.0.1@@", report[3]);
            Assert.Equal("@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@", report[4]);
            // The next step, port 443, passes only where the stand-in listens on that port.
            Assert.Equal("@@ESDiagnostics/PingServer@@@@ESDiagnostics/SuccessText@@", report[8]);

            // A GUID that matches no mailbox makes the mailbox lookup answer No and the report end
            // with the error line.
            parameters.guid = Guid.NewGuid().ToString();
            report = _injector.GetDiagnostics(parameters);
            Assert.Equal("@@ESDiagnostics/MailboxFoundInADText@@@@##RESDiagnostics/NoMsg@@", report[4]);
            Assert.Equal("@@##RESDiagnostics/ErrorMessageText@@@@##RCanNotFindMailboxInADText@@", report.Last());
        }

        /// <summary>
        /// The expert check's last step: the impersonated connect fails (the mailbox's store is gone) while the plain
        /// one works, which is told as an impersonation error.
        /// </summary>
        [Fact]
        public void ExpertDiagnosticsTellAnImpersonationErrorWhenOnlyThePlainConnectWorks()
        {
            NewMailbox("Carl Frey", "carl@contoso.example", "C4rl-pass");
            // The account stays known to the management shell while its mailbox data is removed.
            Directory.Delete(Path.Combine(_server.Data, "carl@contoso.example"), true);
            ConnectionParameters parameters = Account();
            parameters.sourceName = "carl@contoso.example";
            // The check is a non-public static method found by name, so it can only be called
            // through reflection.
            MethodInfo check = typeof(ESWrapper).Assembly.GetType("injector.eswrapper.Diagnostics")
                .GetMethod("HardCheckImpersonationAndConnection", BindingFlags.NonPublic | BindingFlags.Static);

            // Reflection wraps the thrown exception in TargetInvocationException, so the check's
            // own exception is its InnerException.
            var error = Assert.Throws<TargetInvocationException>(() => check.Invoke(null, new object[] { parameters, _injector }));

            Assert.Equal("@@ESDiagnostics/ImpersonationError@@", error.InnerException.Message);
        }

        [Fact]
        public void CompressedRtfMatchesTheSpecificationSample()
        {
            // The compressed sample is written as space-separated hex and parsed into bytes.
            byte[] sample = "2d 00 00 00 2b 00 00 00 4c 5a 46 75 f1 c5 c7 a7 03 00 0a 00 72 63 70 67 31 32 35 42 32 0a f3 20 68 65 6c 09 00 20 62 77 05 b0 6c 64 7d 0a 80 0f a0"
                .Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
            byte[] rtf = Encoding.ASCII.GetBytes("{\\rtf1\\ansi\\ansicpg1252\\pard hello world}\r\n");

            // Decoding the sample must give the RTF text, and encoding that text must give the
            // sample back byte for byte, so the encoder's output is pinned down and not merely
            // decodable.
            Assert.Equal(rtf, LZFu.decode(sample));
            Assert.Equal(sample, LZFu.encode(rtf));
        }
    }
}
