/*
 * Holds one EWS binding per mailbox and runs single-item folder and item calls through it. Each
 * operation builds one request, sends it under a lock on the binding, and passes the response to
 * Check, which returns the first response message or throws the EswException subtype the caller
 * picks. GetFolder and FindFolders also hand the version header the server returned to SetVersion,
 * which fixes Version and raises the schema requested by every later call. Version and the product
 * name are therefore known only after one of those calls, such as Open, or when a version is
 * passed to the constructor.
 */
using System;
using System.Net;
using injector.ExchangeWebServices;

namespace injector.eswrapper
{
    /// <summary>
    /// One mailbox of a connection: its EWS session (as the logon user, or impersonating the mailbox), its identity and
    /// the server version the session reports.
    /// </summary>
    public class ESMailboxManager
    {
        /// <summary>
        /// First build of each cumulative update of Exchange 2013 (15.0), from RTM (index 0) to CU23.
        /// </summary>
        private static readonly int[] Exchange2013Builds =
            { 516, 620, 712, 775, 847, 913, 995, 1044, 1076, 1104, 1130, 1156, 1178, 1210, 1236, 1263, 1293, 1320, 1347, 1365, 1367, 1395, 1473, 1497 };

        /// <summary>
        /// Shared by all instances and never changed in this class; Open reads this folder.
        /// </summary>
        public static readonly DistinguishedFolderIdType Root = new DistinguishedFolderIdType { Id = DistinguishedFolderIdNameType.msgfolderroot };

        /// <summary>
        /// The binding is both the SOAP client and the lock every operation takes, so one manager's
        /// calls run one at a time.
        /// </summary>
        private readonly ExchangeServiceBinding _binding;
        /// <summary>
        /// Null until the constructor receives a version or a response carries one.
        /// GetExchangeProductName reads it directly.
        /// </summary>
        private ServerVersionInfo _versionInfo;

        public string Name;
        public string Address;
        public string MailboxGuid;

        /// <summary>
        /// A session on the EWS address; impersonatedAddress null: the logon user's own mailbox.
        /// </summary>
        public ESMailboxManager(string url, ICredentials credentials, string impersonatedAddress, ServerVersionInfo versionInfo = null)
        {
            // Starts by asking for the Exchange2007_SP1 schema; SetVersion raises it once the
            // server's version is known.
            _binding = new ExchangeServiceBinding
            {
                Url = url,
                Credentials = credentials,
                PreAuthenticate = true,
                RequestServerVersionValue = new RequestServerVersion { Version = ExchangeVersionType.Exchange2007_SP1 }
            };
            // A null or an empty address both mean no impersonation. Otherwise every request
            // carries the ExchangeImpersonation header, naming the mailbox by its primary SMTP
            // address.
            if (!String.IsNullOrEmpty(impersonatedAddress))
            {
                _binding.ExchangeImpersonation = new ExchangeImpersonationType
                {
                    ConnectingSID = new ConnectingSIDType { Item = impersonatedAddress, ItemElementName = ItemChoiceType.PrimarySmtpAddress }
                };
            }
            // A null versionInfo leaves Version at its default and the request at Exchange2007_SP1
            // until the first GetFolder or FindFolders.
            SetVersion(versionInfo);
        }

        #region Version

        /// <summary>
        /// Set only by SetVersion.
        /// </summary>
        public ExchangeVersion Version { get; private set; }

        public ServerVersionInfo GetServerVersionInfo()
        {
            return _versionInfo;
        }

        /// <summary>
        /// E.g. "Exchange Server 2010 SP2", "Exchange Server 2013 CU7", "Exchange Server 2016".
        /// </summary>
        public string GetExchangeProductName()
        {
            // Examples: version 14.2 gives "Exchange Server 2010 SP2", and 8.0 gives "Exchange
            // Server 2007" with no SP suffix.
            ServerVersionInfo v = _versionInfo;
            if (v.MajorVersion == 8 || v.MajorVersion == 14)
            {
                return "Exchange Server " + (v.MajorVersion == 8 ? "2007" : "2010") + (v.MinorVersion > 0 ? " SP" + v.MinorVersion : "");
            }
            if (v.MajorVersion == 15 && v.MinorVersion == 0)
            {
                // Finds the last CU whose first build is at or below the server's build. Build
                // 1076 gives index 8, so "CU8". Index 0 (RTM) or -1 (a build below 516) adds no
                // suffix.
                int cu = Array.FindLastIndex(Exchange2013Builds, build => build <= v.MajorBuildNumber);
                return "Exchange Server 2013" + (cu > 0 ? " CU" + cu : "");
            }
            // Every other version lands here, including major 15 with a non-zero minor. Minor 1
            // reads as 2016 and any other minor as 2019, so 15.2 gives 2019.
            return "Exchange Server " + (v.MinorVersion == 1 ? "2016" : "2019");
        }

        /// <summary>
        /// Takes the version the server reported and asks for its schema from then on.
        /// </summary>
        private void SetVersion(ServerVersionInfo versionInfo)
        {
            // A response without the header leaves the earlier version and schema in place.
            if (versionInfo == null)
            {
                return;
            }
            _versionInfo = versionInfo;
            int minor = versionInfo.MinorVersion;
            switch (versionInfo.MajorVersion)
            {
                case 8:
                    // 8.0 maps to ES2007, 8.1 and 8.2 to ES2007SP1, and 8.3 or above to ES2007SP3.
                    Version = minor == 0 ? ExchangeVersion.ES2007 : minor < 3 ? ExchangeVersion.ES2007SP1 : ExchangeVersion.ES2007SP3;
                    break;
                case 14:
                    // 14.0 maps to ES2010, 14.1 to ES2010SP1, and 14.2 or higher to ES2010SP2.
                    Version = minor == 0 ? ExchangeVersion.ES2010 : minor == 1 ? ExchangeVersion.ES2010SP1 : ExchangeVersion.ES2010SP2;
                    break;
                default:
                    // A major version below 8 counts as ES2007 and 15.0 as ES2013. Everything
                    // else, such as 15.1 or major 16, counts as ES2016.
                    Version = versionInfo.MajorVersion < 8 ? ExchangeVersion.ES2007 : minor == 0 && versionInfo.MajorVersion == 15 ? ExchangeVersion.ES2013 : ExchangeVersion.ES2016;
                    break;
            }
            // Indexed by the numeric value of Version, so the entries must follow the order of the
            // ExchangeVersion members. The entry chosen here goes into the header of every later
            // request.
            ExchangeVersionType[] requested =
            {
                ExchangeVersionType.Exchange2007, ExchangeVersionType.Exchange2007_SP1, ExchangeVersionType.Exchange2007_SP1,
                ExchangeVersionType.Exchange2010, ExchangeVersionType.Exchange2010_SP1, ExchangeVersionType.Exchange2010_SP2,
                ExchangeVersionType.Exchange2013, ExchangeVersionType.Exchange2013_SP1
            };
            _binding.RequestServerVersionValue.Version = requested[(int)Version];
        }

        #endregion

        #region Operations

        /// <summary>
        /// Reads the mailbox's root folder: checks the credentials and the access to the mailbox.
        /// </summary>
        public BaseFolderType Open()
        {
            // A refused request surfaces as an EswException from Check. A successful one also
            // records the server's version.
            return GetFolder(Root);
        }

        public BaseFolderType GetFolder(BaseFolderIdType id)
        {
            var request = new GetFolderType
            {
                FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
                FolderIds = new[] { id }
            };
            BaseResponseMessageType response;
            // The version header is read inside the same lock as the call, so it belongs to this
            // response and not to another thread's.
            lock (_binding)
            {
                response = _binding.GetFolder(request);
                SetVersion(_binding.ServerVersionInfoValue);
            }
            var message = (FolderInfoResponseMessageType)Check(response, (text, code) => new EswException(text));
            // Only one id was sent, so the single result sits at index 0.
            return message.Folders[0];
        }

        /// <summary>
        /// The folders right under the parent.
        /// </summary>
        public BaseFolderType[] FindFolders(BaseFolderIdType parent)
        {
            var request = new FindFolderType
            {
                FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
                ParentFolderIds = new[] { parent },
                Traversal = FolderQueryTraversalType.Shallow
            };
            BaseResponseMessageType response;
            lock (_binding)
            {
                response = _binding.FindFolder(request);
                SetVersion(_binding.ServerVersionInfoValue);
            }
            var message = (FindFolderResponseMessageType)Check(response, (text, code) => new EswException(text));
            // A null Folders array becomes an empty one, so callers can loop over the result
            // without a null check.
            return message.RootFolder.Folders ?? new BaseFolderType[0];
        }

        /// <summary>
        /// Creates the folder under the parent; folderClass null: the server's default (IPF.Note).
        /// </summary>
        public BaseFolderType CreateFolder(BaseFolderIdType parent, string name, string folderClass)
        {
            var request = new CreateFolderType
            {
                ParentFolderId = new TargetFolderIdType { Item = parent },
                Folders = new BaseFolderType[] { new FolderType { DisplayName = name, FolderClass = folderClass } }
            };
            BaseResponseMessageType response;
            lock (_binding)
            {
                response = _binding.CreateFolder(request);
            }
            var message = (FolderInfoResponseMessageType)Check(response, (text, code) => new EswCreateFolderException(text));
            BaseFolderType created = message.Folders[0];
            // The name and class are filled in from the arguments, so the caller gets a complete
            // folder without another GetFolder. A null class is recorded as IPF.Note, matching the
            // server default.
            created.DisplayName = name;
            created.FolderClass = folderClass ?? "IPF.Note";
            return created;
        }

        /// <summary>
        /// Gives the folder the name; returns its id (with its new change key).
        /// </summary>
        public FolderIdType RenameFolder(BaseFolderIdType id, string name)
        {
            var request = new UpdateFolderType
            {
                FolderChanges = new[]
                {
                    new FolderChangeType
                    {
                        // The outer Item is the folder to change. Below it, Item is the field path
                        // and Item1 the folder holding the new value. Only DisplayName is set, so
                        // only that field changes.
                        Item = id,
                        Updates = new[]
                        {
                            new SetFolderFieldType
                            {
                                Item = new PathToUnindexedFieldType { FieldURI = UnindexedFieldURIType.folderDisplayName },
                                Item1 = new FolderType { DisplayName = name }
                            }
                        }
                    }
                }
            };
            BaseResponseMessageType response;
            lock (_binding)
            {
                response = _binding.UpdateFolder(request);
            }
            // Both rename and delete refusals map to EswEditFolderException.
            var message = (FolderInfoResponseMessageType)Check(response, (text, code) => new EswEditFolderException(text));
            return message.Folders[0].FolderId;
        }

        /// <summary>
        /// Deletes the folder with everything in it for good.
        /// </summary>
        public void DeleteFolder(BaseFolderIdType id)
        {
            var request = new DeleteFolderType { FolderIds = new[] { id }, DeleteType = DisposalType.HardDelete };
            BaseResponseMessageType response;
            lock (_binding)
            {
                response = _binding.DeleteFolder(request);
            }
            // The returned message is discarded; only a refusal matters here.
            Check(response, (text, code) => new EswEditFolderException(text));
        }

        /// <summary>
        /// Saves the item in the folder (nothing is sent) and returns its id.
        /// </summary>
        public ItemIdType CreateItem(ItemType item, BaseFolderIdType folder)
        {
            // SaveOnly stores the item in the folder instead of sending it, and SendToNone
            // suppresses meeting invitations. Both Specified flags must be true for these two
            // values to be written.
            var request = new CreateItemType
            {
                SavedItemFolderId = new TargetFolderIdType { Item = folder },
                Items = new NonEmptyArrayOfAllItemsType { Items = new[] { item } },
                MessageDisposition = MessageDispositionType.SaveOnly,
                MessageDispositionSpecified = true,
                SendMeetingInvitations = CalendarItemCreateOrDeleteOperationType.SendToNone,
                SendMeetingInvitationsSpecified = true
            };
            BaseResponseMessageType response;
            lock (_binding)
            {
                response = _binding.CreateItem(request);
            }
            // Folder-not-found and invalid-folder-id errors become EswBadDestinationException, and
            // every other refusal becomes EswBadItemException. The cast gives the two branches of
            // the conditional a common type.
            var message = (ItemInfoResponseMessageType)Check(response, (text, code) =>
                code == ResponseCodeType.ErrorFolderNotFound || code == ResponseCodeType.ErrorInvalidFolderId
                    ? (EswException)new EswBadDestinationException(text)
                    : new EswBadItemException(text));
            // The id of the one item sent is the only thing the caller gets back.
            return message.Items.Items[0].ItemId;
        }

        /// <summary>
        /// The response's message; a refusal is thrown as the exception error makes of its text and code.
        /// </summary>
        private static ResponseMessageType Check(BaseResponseMessageType response, Func<string, ResponseCodeType, EswException> error)
        {
            // Only the first response message is checked, which covers every request here because
            // each carries exactly one folder or item.
            ResponseMessageType message = response.ResponseMessages.Items[0];
            if (message.ResponseClass == ResponseClassType.Error)
            {
                // The text reads "code: message". The code is passed on separately so the caller
                // can choose the exception class.
                throw error(message.ResponseCode + ": " + message.MessageText, message.ResponseCode);
            }
            return message;
        }

        #endregion
    }
}
