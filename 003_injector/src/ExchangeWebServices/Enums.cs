/*
 * Each member name is the exact text XmlSerializer writes and reads, so a member's spelling,
 * including case and underscores, is its wire value. Renaming a member changes the XML or breaks
 * parsing. Only folderDisplayName differs from its text, through XmlEnum. Members get implicit
 * numbers 0, 1, 2 in declaration order; the XML ignores them, but any cast to or from int depends
 * on that order. Every enum sits in the types namespace except ResponseCodeType, which is in the
 * messages namespace.
 */
using System;
using System.Xml.Serialization;

// The enumerations of the Exchange Web Services proxy (types.xsd) that the parsers and ESWrapper use. The parsers turn
// names from the engine's item XML into these values, so each has its full value set.
namespace injector.ExchangeWebServices
{
    /// <summary>
    /// Underscored members such as Exchange2010_SP1 are written exactly as spelled.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum ExchangeVersionType
    {
        Exchange2007,
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    /// <summary>
    /// Most scalar types here have an Array partner. Error, Null and Object... Error and Null have
    /// none.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum MapiPropertyTypeType
    {
        ApplicationTime,
        ApplicationTimeArray,
        Binary,
        BinaryArray,
        Boolean,
        CLSID,
        CLSIDArray,
        Currency,
        CurrencyArray,
        Double,
        DoubleArray,
        Error,
        Float,
        FloatArray,
        Integer,
        IntegerArray,
        Long,
        LongArray,
        Null,
        Object,
        ObjectArray,
        Short,
        ShortArray,
        SystemTime,
        SystemTimeArray,
        String,
        StringArray
    }

    /// <summary>
    /// Well-known property sets that a named extended property can refer to.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum DistinguishedPropertySetType
    {
        Meeting,
        Appointment,
        Common,
        PublicStrings,
        Address,
        InternetHeaders,
        CalendarAssistant,
        UnifiedMessaging,
        Task,
        Sharing
    }

    /// <summary>
    /// XmlSerializer matches enum text exactly, so HTML must stay in capitals.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum BodyTypeType
    {
        HTML,
        Text
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum ImportanceChoicesType
    {
        Low,
        Normal,
        High
    }

    /// <summary>
    /// Normal is first, so an unset field of this type serializes as Normal.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum SensitivityChoicesType
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum MemberStatusType
    {
        Unrecognized,
        Normal,
        Demoted
    }

    /// <summary>
    /// Members such as PublicDL and PrivateDL keep their mixed case on the wire.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum MailboxTypeType
    {
        Unknown,
        OneOff,
        Mailbox,
        PublicDL,
        PrivateDL,
        Contact,
        PublicFolder,
        GroupMailbox
    }

    /// <summary>
    /// The three keys under which a contact's e-mail addresses are stored.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum EmailAddressKeyType
    {
        EmailAddress1,
        EmailAddress2,
        EmailAddress3
    }

    /// <summary>
    /// Same three-slot pattern as the e-mail keys.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum ImAddressKeyType
    {
        ImAddress1,
        ImAddress2,
        ImAddress3
    }

    /// <summary>
    /// The keys a contact's phone numbers are stored under.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum PhoneNumberKeyType
    {
        AssistantPhone,
        BusinessFax,
        BusinessPhone,
        BusinessPhone2,
        Callback,
        CarPhone,
        CompanyMainPhone,
        HomeFax,
        HomePhone,
        HomePhone2,
        Isdn,
        MobilePhone,
        OtherFax,
        OtherTelephone,
        Pager,
        PrimaryPhone,
        RadioPhone,
        Telex,
        TtyTddPhone
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum PhysicalAddressKeyType
    {
        Home,
        Business,
        Other
    }

    /// <summary>
    /// The leading None shifts the numbers: Home is 0 in PhysicalAddressKeyType but 1 here, so
    /// convert between the two by name, not by cast.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum PhysicalAddressIndexType
    {
        None,
        Home,
        Business,
        Other
    }

    /// <summary>
    /// Holds both None and Empty, and they are distinct values.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum FileAsMappingType
    {
        None,
        LastCommaFirst,
        FirstSpaceLast,
        Company,
        LastCommaFirstCompany,
        CompanyLastFirst,
        LastFirst,
        LastFirstCompany,
        CompanyLastCommaFirst,
        LastFirstSuffix,
        LastSpaceFirstCompany,
        CompanyLastSpaceFirst,
        LastSpaceFirst,
        DisplayName,
        FirstName,
        LastFirstMiddleSuffix,
        LastName,
        Empty
    }

    /// <summary>
    /// Lower-case names because these are the wire values of distinguished folder ids.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum DistinguishedFolderIdNameType
    {
        calendar,
        contacts,
        deleteditems,
        drafts,
        inbox,
        journal,
        notes,
        outbox,
        sentitems,
        tasks,
        msgfolderroot,
        publicfoldersroot,
        root,
        junkemail,
        searchfolders,
        voicemail,
        recoverableitemsroot,
        recoverableitemsdeletions,
        recoverableitemsversions,
        recoverableitemspurges,
        archiveroot,
        archivemsgfolderroot,
        archivedeleteditems,
        archiverecoverableitemsroot,
        archiverecoverableitemsdeletions,
        archiverecoverableitemsversions,
        archiverecoverableitemspurges,
        syncissues,
        conflicts,
        localfailures,
        serverfailures,
        recipientcache,
        quickcontacts,
        conversationhistory,
        adminauditlogs,
        todosearch,
        mycontacts,
        directory,
        imcontactlist,
        peopleconnect,
        favorites
    }

    /// <summary>
    /// IdOnly is first, so an unset shape field serializes as IdOnly.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum FolderQueryTraversalType
    {
        /// <summary>
        /// Shallow is 0, the value a request sends when Traversal is left unset.
        /// </summary>
        Shallow,
        Deep,
        SoftDeleted
    }

    /// <summary>
    /// Sent only when CreateItemType's matching Specified flag is set.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum MessageDispositionType
    {
        SaveOnly,
        SendOnly,
        SendAndSaveCopy
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum CalendarItemCreateOrDeleteOperationType
    {
        SendToNone,
        SendOnlyToAll,
        SendToAllAndSaveCopy
    }

    /// <summary>
    /// HardDelete is 0, so a delete request with no DeleteType set asks for a hard delete.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum DisposalType
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems
    }

    /// <summary>
    /// The folder fields ESWrapper changes (the schema's list is much longer).
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum UnindexedFieldURIType
    {
        /// <summary>
        /// On the wire this member reads "folder:DisplayName".
        /// </summary>
        [XmlEnum("folder:DisplayName")]
        folderDisplayName
    }

    /// <summary>
    /// The outcome class of each response message.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// The response codes of the operations ESWrapper calls (the schema's list is much longer).
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public enum ResponseCodeType
    {
        NoError,
        ErrorAccessDenied,
        ErrorCreateItemAccessDenied,
        ErrorDeleteDistinguishedFolder,
        ErrorFolderExists,
        ErrorFolderNotFound,
        ErrorImpersonateUserDenied,
        ErrorImpersonationFailed,
        ErrorInternalServerError,
        ErrorInvalidExtendedPropertyValue,
        ErrorInvalidFolderId,
        ErrorInvalidIdMalformed,
        ErrorInvalidPropertySet,
        ErrorInvalidRequest,
        ErrorItemNotFound,
        ErrorMailboxStoreUnavailable,
        ErrorNonExistentMailbox,
        ErrorParentFolderNotFound,
        ErrorSchemaValidation,
        ErrorServerBusy
    }
}
