/*
 * Maps the Exchange Web Services SOAP schema onto plain classes that XmlSerializer reads and
 * writes. SOAP header classes carry the requested schema, the version the server reports and the
 * impersonated mailbox. Item, attachment and folder classes carry mailbox content and folder ids.
 * Base classes list their subclasses with XmlInclude, so a field or array typed by the base can
 * hold any of them, and a member with several XmlElement or XmlArrayItem attributes takes its
 * element name from the runtime type. Optional value-type fields are paired with an ignored
 * Specified flag that decides whether the field appears in the XML.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// The part of the Exchange Web Services proxy (wsdl.exe style, types.xsd) that the item parsers and ESWrapper use.
namespace injector.ExchangeWebServices
{
    /// <summary>
    /// Every XmlType and XmlRoot here uses these namespace URIs. An element in any other namespace
    /// is skipped by the serializer, which leaves the matching field at its default.
    /// </summary>
    static class Ns
    {
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    }

    #region Headers

    /// <summary>
    /// SOAP header whose Version names the schema the client asks for. ESMailboxManager starts it
    /// at Exchange2007_SP1 and raises it once the server reports its version.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types), XmlRoot(Namespace = Ns.Types, IsNullable = false)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute]
        public ExchangeVersionType Version;
    }

    /// <summary>
    /// SOAP header in which the server returns its version. ESMailboxManager reads it after each
    /// GetFolder and FindFolders call to choose its schema and product name.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types), XmlRoot(Namespace = Ns.Types, IsNullable = false)]
    public class ServerVersionInfo : SoapHeader
    {
        [XmlAttribute]
        public int MajorVersion;
        /// <summary>
        /// XmlSerializer convention: a bool marked XmlIgnore and named after a value-type field
        /// plus Specified is set true when that element was read, and it must be true for the field
        /// to be written. With it false, MajorVersion simply stays 0. The same pairing recurs for
        /// every optional value field below.
        /// </summary>
        [XmlIgnore]
        public bool MajorVersionSpecified;
        [XmlAttribute]
        public int MinorVersion;
        [XmlIgnore]
        public bool MinorVersionSpecified;
        [XmlAttribute]
        public int MajorBuildNumber;
        [XmlIgnore]
        public bool MajorBuildNumberSpecified;
        [XmlAttribute]
        public int MinorBuildNumber;
        [XmlIgnore]
        public bool MinorBuildNumberSpecified;
        [XmlAttribute]
        public string Version;
    }

    /// <summary>
    /// The XmlRoot name makes the header element ExchangeImpersonation rather than the class name.
    /// While it is set, requests act as the mailbox named in ConnectingSID.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types), XmlRoot("ExchangeImpersonation", Namespace = Ns.Types, IsNullable = false)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ConnectingSIDType
    {
        /// <summary>
        /// Item is one string that can appear under four element names. The serializer writes Item
        /// under the name ItemElementName selects and sets ItemElementName when reading, so the two
        /// belong together. Left unset, ItemElementName is the enum's first value,
        /// PrimarySmtpAddress.
        /// </summary>
        [XmlElement("PrimarySmtpAddress", typeof(string))]
        [XmlElement("PrincipalName", typeof(string))]
        [XmlElement("SID", typeof(string))]
        [XmlElement("SmtpAddress", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// These names must match the XmlElement names on ConnectingSIDType.Item exactly, because the
    /// serializer pairs them by name. IncludeInSchema false keeps the enum out of generated
    /// schemas.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        PrimarySmtpAddress,
        PrincipalName,
        SID,
        SmtpAddress
    }

    #endregion

    #region Items

    /// <summary>
    /// Registers the four subclasses so that an ItemType field or array can carry them. Where the
    /// element name alone does not fix the type, the serializer marks them with xsi:type.
    /// </summary>
    [XmlInclude(typeof(MessageType)), XmlInclude(typeof(PostItemType)), XmlInclude(typeof(ContactItemType)), XmlInclude(typeof(DistributionListType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ItemType
    {
        public ItemIdType ItemId;
        public string ItemClass;
        public string Subject;
        public SensitivityChoicesType Sensitivity;
        [XmlIgnore]
        public bool SensitivitySpecified;
        public BodyType Body;
        /// <summary>
        /// Each array entry is written as FileAttachment or ItemAttachment according to its runtime
        /// type, and read back as that type.
        /// </summary>
        [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), IsNullable = false)]
        [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), IsNullable = false)]
        public AttachmentType[] Attachments;
        public DateTime DateTimeReceived;
        [XmlIgnore]
        public bool DateTimeReceivedSpecified;
        /// <summary>
        /// A wrapped list: a Categories element holding one String element per category. A null
        /// array writes no Categories element at all.
        /// </summary>
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Categories;
        public ImportanceChoicesType Importance;
        [XmlIgnore]
        public bool ImportanceSpecified;
        public bool IsDraft;
        [XmlIgnore]
        public bool IsDraftSpecified;
        public DateTime DateTimeSent;
        [XmlIgnore]
        public bool DateTimeSentSpecified;
        public DateTime DateTimeCreated;
        [XmlIgnore]
        public bool DateTimeCreatedSpecified;
        public DateTime ReminderDueBy;
        [XmlIgnore]
        public bool ReminderDueBySpecified;
        public bool ReminderIsSet;
        [XmlIgnore]
        public bool ReminderIsSetSpecified;
        /// <summary>
        /// Held as a string, so whatever text the element carries is kept without parsing.
        /// </summary>
        public string ReminderMinutesBeforeStart;
        /// <summary>
        /// There is no array wrapper here: each entry becomes its own ExtendedProperty element
        /// directly inside the item.
        /// </summary>
        [XmlElement("ExtendedProperty")]
        public ExtendedPropertyType[] ExtendedProperty;
        /// <summary>
        /// DataType language maps to xs:language, a culture tag such as en-US.
        /// </summary>
        [XmlElement(DataType = "language")]
        public string Culture;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class MessageType : ItemType
    {
        /// <summary>
        /// Sender and From are single elements that each wrap one Mailbox. The recipient lists are
        /// Mailbox elements inside ToRecipients, CcRecipients, BccRecipients and ReplyTo.
        /// </summary>
        public SingleRecipientType Sender;
        [XmlArrayItem("Mailbox", IsNullable = false)]
        public EmailAddressType[] ToRecipients;
        [XmlArrayItem("Mailbox", IsNullable = false)]
        public EmailAddressType[] CcRecipients;
        [XmlArrayItem("Mailbox", IsNullable = false)]
        public EmailAddressType[] BccRecipients;
        public SingleRecipientType From;
        public bool IsRead;
        [XmlIgnore]
        public bool IsReadSpecified;
        [XmlArrayItem("Mailbox", IsNullable = false)]
        public EmailAddressType[] ReplyTo;
    }

    /// <summary>
    /// PostItemType derives straight from ItemType, so it declares its own From, IsRead and Sender
    /// instead of sharing MessageType's.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public class PostItemType : ItemType
    {
        public SingleRecipientType From;
        public bool IsRead;
        [XmlIgnore]
        public bool IsReadSpecified;
        public SingleRecipientType Sender;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ContactItemType : ItemType
    {
        public string FileAs;
        public FileAsMappingType FileAsMapping;
        [XmlIgnore]
        public bool FileAsMappingSpecified;
        public string GivenName;
        public string MiddleName;
        public string Nickname;
        public CompleteNameType CompleteName;
        public string CompanyName;
        /// <summary>
        /// Each Entry carries its Key as an attribute, so these arrays work as keyed dictionaries
        /// of addresses and numbers rather than plain lists.
        /// </summary>
        [XmlArrayItem("Entry", IsNullable = false)]
        public EmailAddressDictionaryEntryType[] EmailAddresses;
        [XmlArrayItem("Entry", IsNullable = false)]
        public PhysicalAddressDictionaryEntryType[] PhysicalAddresses;
        [XmlArrayItem("Entry", IsNullable = false)]
        public PhoneNumberDictionaryEntryType[] PhoneNumbers;
        public string AssistantName;
        public DateTime Birthday;
        [XmlIgnore]
        public bool BirthdaySpecified;
        /// <summary>
        /// Typed xs:anyURI in the XML but held as a plain string, with no checking here.
        /// </summary>
        [XmlElement(DataType = "anyURI")]
        public string BusinessHomePage;
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Children;
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Companies;
        public string Department;
        public string Generation;
        [XmlArrayItem("Entry", IsNullable = false)]
        public ImAddressDictionaryEntryType[] ImAddresses;
        public string JobTitle;
        public string Manager;
        public string OfficeLocation;
        public PhysicalAddressIndexType PostalAddressIndex;
        [XmlIgnore]
        public bool PostalAddressIndexSpecified;
        public string Profession;
        public string SpouseName;
        public string Surname;
        public DateTime WeddingAnniversary;
        [XmlIgnore]
        public bool WeddingAnniversarySpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class DistributionListType : ItemType
    {
        public string DisplayName;
        public string FileAs;
        [XmlArrayItem("Member", IsNullable = false)]
        public MemberType[] Members;
    }

    /// <summary>
    /// Each Member element holds Key as an attribute and Mailbox and Status as children.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public class MemberType
    {
        public EmailAddressType Mailbox;
        public MemberStatusType Status;
        [XmlIgnore]
        public bool StatusSpecified;
        [XmlAttribute]
        public string Key;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class CompleteNameType
    {
        public string Title;
        public string FirstName;
        public string MiddleName;
        public string LastName;
        public string Suffix;
        public string Initials;
        public string FullName;
        public string Nickname;
        public string YomiFirstName;
        public string YomiLastName;
    }

    /// <summary>
    /// EmailAddressType is the only subclass listed, so a field typed by this base can hold only
    /// that type.
    /// </summary>
    [XmlInclude(typeof(EmailAddressType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public abstract class BaseEmailAddressType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class EmailAddressType : BaseEmailAddressType
    {
        public string Name;
        public string EmailAddress;
        public string RoutingType;
        public MailboxTypeType MailboxType;
        [XmlIgnore]
        public bool MailboxTypeSpecified;
        public ItemIdType ItemId;
    }

    /// <summary>
    /// Wraps one address as a Mailbox child element. A null Item writes the wrapper with no Mailbox
    /// inside.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public class SingleRecipientType
    {
        [XmlElement("Mailbox")]
        public EmailAddressType Item;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class BodyType
    {
        /// <summary>
        /// Named BodyType1 because C# forbids a member with the same name as its enclosing class.
        /// The XmlAttribute name restores BodyType in the XML, and Value is the element's text
        /// content.
        /// </summary>
        [XmlAttribute("BodyType")]
        public BodyTypeType BodyType1;
        [XmlText]
        public string Value;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ExtendedPropertyType
    {
        public PathToExtendedFieldType ExtendedFieldURI;
        /// <summary>
        /// Item holds a string when the element is Value and a NonEmptyArrayOfPropertyValuesType
        /// when it is Values, so readers must test its type. When writing, its runtime type picks
        /// the element name.
        /// </summary>
        [XmlElement("Value", typeof(string))]
        [XmlElement("Values", typeof(NonEmptyArrayOfPropertyValuesType))]
        public object Item;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class NonEmptyArrayOfPropertyValuesType
    {
        /// <summary>
        /// Repeated Value elements with no wrapper, one per value of a multi-valued property.
        /// </summary>
        [XmlElement("Value")]
        public string[] Items;
    }

    [XmlInclude(typeof(PathToExtendedFieldType)), XmlInclude(typeof(PathToUnindexedFieldType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public abstract class BasePathToElementType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class PathToExtendedFieldType : BasePathToElementType
    {
        [XmlAttribute]
        public DistinguishedPropertySetType DistinguishedPropertySetId;
        [XmlIgnore]
        public bool DistinguishedPropertySetIdSpecified;
        [XmlAttribute]
        public string PropertySetId;
        [XmlAttribute]
        public string PropertyTag;
        [XmlAttribute]
        public string PropertyName;
        [XmlAttribute]
        public int PropertyId;
        [XmlIgnore]
        public bool PropertyIdSpecified;
        /// <summary>
        /// PropertyType has no Specified flag, so it is always written; if left unset it is written
        /// as its enum's first value.
        /// </summary>
        [XmlAttribute]
        public MapiPropertyTypeType PropertyType;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class PathToUnindexedFieldType : BasePathToElementType
    {
        /// <summary>
        /// Names a built-in property, such as folderDisplayName, which RenameFolder sets.
        /// </summary>
        [XmlAttribute]
        public UnindexedFieldURIType FieldURI;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class EmailAddressDictionaryEntryType
    {
        /// <summary>
        /// Key, Name, RoutingType and MailboxType are written as attributes; the address itself is
        /// the element's text.
        /// </summary>
        [XmlAttribute]
        public EmailAddressKeyType Key;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string RoutingType;
        [XmlAttribute]
        public MailboxTypeType MailboxType;
        [XmlIgnore]
        public bool MailboxTypeSpecified;
        [XmlText]
        public string Value;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ImAddressDictionaryEntryType
    {
        [XmlAttribute]
        public ImAddressKeyType Key;
        [XmlText]
        public string Value;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class PhoneNumberDictionaryEntryType
    {
        [XmlAttribute]
        public PhoneNumberKeyType Key;
        [XmlText]
        public string Value;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class PhysicalAddressDictionaryEntryType
    {
        /// <summary>
        /// The address parts are child elements, while Key stays an attribute of the Entry.
        /// </summary>
        public string Street;
        public string City;
        public string State;
        public string CountryOrRegion;
        public string PostalCode;
        [XmlAttribute]
        public PhysicalAddressKeyType Key;
    }

    /// <summary>
    /// Registers both attachment kinds so that the Attachments array and other AttachmentType
    /// fields can hold them.
    /// </summary>
    [XmlInclude(typeof(FileAttachmentType)), XmlInclude(typeof(ItemAttachmentType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public class AttachmentType
    {
        public string Name;
        public string ContentType;
        public string ContentId;
        public bool IsInline;
        [XmlIgnore]
        public bool IsInlineSpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FileAttachmentType : AttachmentType
    {
        /// <summary>
        /// Written and read as base64 text, with the whole content held in memory as one byte
        /// array.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Content;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ItemAttachmentType : AttachmentType
    {
        /// <summary>
        /// When reading, the element name tells the serializer which ItemType subclass to create.
        /// When writing, the runtime type picks the name, and a plain ItemType maps to Item.
        /// </summary>
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        [XmlElement("Contact", typeof(ContactItemType))]
        [XmlElement("DistributionList", typeof(DistributionListType))]
        [XmlElement("PostItem", typeof(PostItemType))]
        public ItemType Item;
    }

    [XmlInclude(typeof(ItemIdType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public abstract class BaseItemIdType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ItemIdType : BaseItemIdType
    {
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string ChangeKey;
    }

    #endregion

    #region Folders

    /// <summary>
    /// Lists the folder kinds so arrays typed by the base can hold them. TasksFolderType and
    /// SearchFolderType derive from FolderType and so also carry UnreadCount.
    /// </summary>
    [XmlInclude(typeof(FolderType)), XmlInclude(typeof(CalendarFolderType)), XmlInclude(typeof(ContactsFolderType))]
    [XmlInclude(typeof(TasksFolderType)), XmlInclude(typeof(SearchFolderType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public abstract class BaseFolderType
    {
        public FolderIdType FolderId;
        public FolderIdType ParentFolderId;
        public string FolderClass;
        public string DisplayName;
        public int TotalCount;
        [XmlIgnore]
        public bool TotalCountSpecified;
        public int ChildFolderCount;
        [XmlIgnore]
        public bool ChildFolderCountSpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FolderType : BaseFolderType
    {
        public int UnreadCount;
        [XmlIgnore]
        public bool UnreadCountSpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class CalendarFolderType : BaseFolderType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ContactsFolderType : BaseFolderType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class TasksFolderType : FolderType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class SearchFolderType : FolderType
    {
    }

    [XmlInclude(typeof(FolderIdType)), XmlInclude(typeof(DistinguishedFolderIdType))]
    [Serializable, XmlType(Namespace = Ns.Types)]
    public abstract class BaseFolderIdType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string ChangeKey;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        /// <summary>
        /// Mailbox is an optional child element. Id is a named folder such as msgfolderroot, which
        /// ESMailboxManager.Root uses.
        /// </summary>
        public EmailAddressType Mailbox;
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
        [XmlAttribute]
        public string ChangeKey;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class TargetFolderIdType
    {
        /// <summary>
        /// Holds either id kind, and the runtime type picks DistinguishedFolderId or FolderId as
        /// the element name.
        /// </summary>
        [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType))]
        [XmlElement("FolderId", typeof(FolderIdType))]
        public BaseFolderIdType Item;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FolderResponseShapeType
    {
        /// <summary>
        /// Every folder call in ESMailboxManager asks for BaseShape Default.
        /// </summary>
        public DefaultShapeNamesType BaseShape;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FindFolderParentType
    {
        /// <summary>
        /// The element name sets the folder kind of each entry. FindFolders turns a null array into
        /// an empty one.
        /// </summary>
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), IsNullable = false)]
        [XmlArrayItem("Folder", typeof(FolderType), IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), IsNullable = false)]
        public BaseFolderType[] Folders;
        /// <summary>
        /// Paging attributes, each with its own Specified flag; FindFolders returns only Folders
        /// and does not read them.
        /// </summary>
        [XmlAttribute]
        public int IndexedPagingOffset;
        [XmlIgnore]
        public bool IndexedPagingOffsetSpecified;
        [XmlAttribute]
        public int TotalItemsInView;
        [XmlIgnore]
        public bool TotalItemsInViewSpecified;
        [XmlAttribute]
        public bool IncludesLastItemInRange;
        [XmlIgnore]
        public bool IncludesLastItemInRangeSpecified;
    }

    #endregion
}
