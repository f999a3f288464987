/*
 * Each ExchangeServiceBinding method sends one request object as the bare SOAP body element and
 * casts the first value Invoke returns to that operation's response type. The three header fields
 * are shared by every call: two are sent, and ServerVersionInfoValue is filled from the reply.
 * Every response carries ArrayOfResponseMessagesType, whose Items array has a parallel
 * ItemsElementName array naming the element each entry came from. Polymorphic fields rely on
 * XmlElement, XmlArrayItem and XmlInclude lists, so any subtype used at run time must appear in
 * the matching list.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// The requests, responses and service binding of the Exchange Web Services proxy (messages.xsd, Services.wsdl) for the
// operations ESWrapper calls: GetFolder, FindFolder, CreateFolder, UpdateFolder, DeleteFolder, CreateItem.
namespace injector.ExchangeWebServices
{
    #region Requests

    /// <summary>
    /// XmlInclude tells the serializer which derived request types may stand where BaseRequestType
    /// is declared.
    /// </summary>
    [XmlInclude(typeof(GetFolderType)), XmlInclude(typeof(FindFolderType)), XmlInclude(typeof(CreateFolderType)), XmlInclude(typeof(CreateItemType))]
    [XmlInclude(typeof(UpdateFolderType)), XmlInclude(typeof(DeleteFolderType))]
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public abstract class BaseRequestType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class GetFolderType : BaseRequestType
    {
        /// <summary>
        /// Chooses which folder properties the server returns.
        /// </summary>
        public FolderResponseShapeType FolderShape;
        /// <summary>
        /// Each entry is written as DistinguishedFolderId or FolderId according to its exact type.
        /// Any other BaseFolderIdType subtype makes serialization throw.
        /// </summary>
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderIdType[] FolderIds;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class FindFolderType : BaseRequestType
    {
        public FolderResponseShapeType FolderShape;
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;
        /// <summary>
        /// Written as an attribute and always present; left unset it sends Shallow.
        /// </summary>
        [XmlAttribute]
        public FolderQueryTraversalType Traversal;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateFolderType : BaseRequestType
    {
        /// <summary>
        /// The folder under which the new folders are created.
        /// </summary>
        public TargetFolderIdType ParentFolderId;
        /// <summary>
        /// Element names follow each folder's exact type, for example a TasksFolderType entry is
        /// written as TasksFolder.
        /// </summary>
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderType[] Folders;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class UpdateFolderType : BaseRequestType
    {
        /// <summary>
        /// Each change names one folder and the fields to set on it.
        /// </summary>
        [XmlArrayItem("FolderChange", Namespace = Ns.Types, IsNullable = false)]
        public FolderChangeType[] FolderChanges;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class FolderChangeType
    {
        /// <summary>
        /// The element name follows the id's runtime type.
        /// </summary>
        [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType))]
        [XmlElement("FolderId", typeof(FolderIdType))]
        public BaseFolderIdType Item;
        [XmlArrayItem("SetFolderField", typeof(SetFolderFieldType), IsNullable = false)]
        public SetFolderFieldType[] Updates;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class SetFolderFieldType
    {
        /// <summary>
        /// Item is the field path, written as FieldURI, and Item1 is a folder carrying the new
        /// value. They are written in that order.
        /// </summary>
        [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
        public BasePathToElementType Item;
        [XmlElement("Folder", typeof(FolderType))]
        public BaseFolderType Item1;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class DeleteFolderType : BaseRequestType
    {
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderIdType[] FolderIds;
        /// <summary>
        /// Always written; left unset it sends HardDelete.
        /// </summary>
        [XmlAttribute]
        public DisposalType DeleteType;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateItemType : BaseRequestType
    {
        /// <summary>
        /// The folder where created items are saved.
        /// </summary>
        public TargetFolderIdType SavedItemFolderId;
        public NonEmptyArrayOfAllItemsType Items;
        /// <summary>
        /// Written only when MessageDispositionSpecified is true. That flag defaults to false, so
        /// the attribute is omitted unless a caller sets it.
        /// </summary>
        [XmlAttribute]
        public MessageDispositionType MessageDisposition;
        [XmlIgnore]
        public bool MessageDispositionSpecified;
        /// <summary>
        /// Follows the same Specified rule as MessageDisposition.
        /// </summary>
        [XmlAttribute]
        public CalendarItemCreateOrDeleteOperationType SendMeetingInvitations;
        [XmlIgnore]
        public bool SendMeetingInvitationsSpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class NonEmptyArrayOfAllItemsType
    {
        /// <summary>
        /// Each item is written under the element name of its exact type, so a MessageType entry
        /// becomes Message and a plain ItemType entry becomes Item.
        /// </summary>
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        [XmlElement("Contact", typeof(ContactItemType))]
        [XmlElement("DistributionList", typeof(DistributionListType))]
        [XmlElement("PostItem", typeof(PostItemType))]
        public ItemType[] Items;
    }

    #endregion

    #region Responses

    [XmlInclude(typeof(GetFolderResponseType)), XmlInclude(typeof(FindFolderResponseType))]
    [XmlInclude(typeof(CreateFolderResponseType)), XmlInclude(typeof(CreateItemResponseType))]
    [XmlInclude(typeof(UpdateFolderResponseType)), XmlInclude(typeof(DeleteFolderResponseType))]
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class BaseResponseMessageType
    {
        /// <summary>
        /// Holds one response message per requested object, in the order of the request.
        /// </summary>
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    /// <summary>
    /// Adds no members; the separate type gives GetFolder its own return element.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class GetFolderResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class FindFolderResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateFolderResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateItemResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class UpdateFolderResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class DeleteFolderResponseType : BaseResponseMessageType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// FolderInfoResponseMessageType is mapped to three element names, so its type alone cannot
        /// tell a GetFolder reply from a CreateFolder one. ItemsElementName[i] records which
        /// element Items[i] was read from.
        /// </summary>
        [XmlElement("CreateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlElement("CreateItemResponseMessage", typeof(ItemInfoResponseMessageType))]
        [XmlElement("DeleteFolderResponseMessage", typeof(ResponseMessageType))]
        [XmlElement("FindFolderResponseMessage", typeof(FindFolderResponseMessageType))]
        [XmlElement("GetFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlElement("UpdateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public ResponseMessageType[] Items;
        /// <summary>
        /// Filled by the serializer alongside Items and never written as an element of its own.
        /// </summary>
        [XmlElement("ItemsElementName"), XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;
    }

    /// <summary>
    /// Kept out of the schema; member names must equal the element names listed on Items.
    /// </summary>
    [Serializable, XmlType(Namespace = Ns.Messages, IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        CreateFolderResponseMessage,
        CreateItemResponseMessage,
        DeleteFolderResponseMessage,
        FindFolderResponseMessage,
        GetFolderResponseMessage,
        UpdateFolderResponseMessage
    }

    [XmlInclude(typeof(ItemInfoResponseMessageType)), XmlInclude(typeof(FolderInfoResponseMessageType))]
    [XmlInclude(typeof(FindFolderResponseMessageType))]
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class ResponseMessageType
    {
        public string MessageText;
        /// <summary>
        /// Meaningful only when ResponseCodeSpecified is true. Otherwise it holds NoError, its
        /// unset value.
        /// </summary>
        public ResponseCodeType ResponseCode;
        [XmlIgnore]
        public bool ResponseCodeSpecified;
        /// <summary>
        /// Read only when DescriptiveLinkKeySpecified is true.
        /// </summary>
        public int DescriptiveLinkKey;
        [XmlIgnore]
        public bool DescriptiveLinkKeySpecified;
        /// <summary>
        /// Success, Warning or Error, read from an attribute.
        /// </summary>
        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class ItemInfoResponseMessageType : ResponseMessageType
    {
        /// <summary>
        /// The items the server created, with the same element-name mapping as the request.
        /// </summary>
        public ArrayOfRealItemsType Items;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        [XmlElement("Contact", typeof(ContactItemType))]
        [XmlElement("DistributionList", typeof(DistributionListType))]
        [XmlElement("PostItem", typeof(PostItemType))]
        public ItemType[] Items;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class FolderInfoResponseMessageType : ResponseMessageType
    {
        /// <summary>
        /// Folders returned for GetFolder, CreateFolder or UpdateFolder.
        /// </summary>
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderType[] Folders;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class FindFolderResponseMessageType : ResponseMessageType
    {
        /// <summary>
        /// The parent folder holding the found folders.
        /// </summary>
        public FindFolderParentType RootFolder;
    }

    #endregion

    #region Binding

    /// <summary>
    /// These XmlInclude lists let the protocol's serializer accept derived instances wherever a
    /// base type is declared.
    /// </summary>
    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Ns.Messages)]
    [XmlInclude(typeof(BaseRequestType)), XmlInclude(typeof(BaseFolderIdType)), XmlInclude(typeof(BaseFolderType))]
    [XmlInclude(typeof(ResponseMessageType)), XmlInclude(typeof(BaseEmailAddressType)), XmlInclude(typeof(BasePathToElementType))]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sent with every call; a null field sends no header.
        /// </summary>
        public ExchangeImpersonationType ExchangeImpersonation;
        public RequestServerVersion RequestServerVersionValue;
        /// <summary>
        /// Direction Out: filled from the reply's header after each call, never sent.
        /// </summary>
        public ServerVersionInfo ServerVersionInfoValue;

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/GetFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetFolderResponse", Namespace = Ns.Messages)]
        public GetFolderResponseType GetFolder([XmlElement("GetFolder", Namespace = Ns.Messages)] GetFolderType GetFolder1)
        {
            // Invoke returns the output values and [0] is the response body; a SOAP fault comes
            // back as a SoapException.
            return (GetFolderResponseType)Invoke("GetFolder", new object[] { GetFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/FindFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindFolderResponse", Namespace = Ns.Messages)]
        public FindFolderResponseType FindFolder([XmlElement("FindFolder", Namespace = Ns.Messages)] FindFolderType FindFolder1)
        {
            // The replies are FindFolderResponseMessage entries carrying RootFolder.
            return (FindFolderResponseType)Invoke("FindFolder", new object[] { FindFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/CreateFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateFolderResponse", Namespace = Ns.Messages)]
        public CreateFolderResponseType CreateFolder([XmlElement("CreateFolder", Namespace = Ns.Messages)] CreateFolderType CreateFolder1)
        {
            // The replies are FolderInfoResponseMessage entries listing the created folders.
            return (CreateFolderResponseType)Invoke("CreateFolder", new object[] { CreateFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/UpdateFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("UpdateFolderResponse", Namespace = Ns.Messages)]
        public UpdateFolderResponseType UpdateFolder([XmlElement("UpdateFolder", Namespace = Ns.Messages)] UpdateFolderType UpdateFolder1)
        {
            // Each FolderChange in the request gets its own reply message.
            return (UpdateFolderResponseType)Invoke("UpdateFolder", new object[] { UpdateFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/DeleteFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("DeleteFolderResponse", Namespace = Ns.Messages)]
        public DeleteFolderResponseType DeleteFolder([XmlElement("DeleteFolder", Namespace = Ns.Messages)] DeleteFolderType DeleteFolder1)
        {
            // The replies are plain ResponseMessageType entries with only a code, a class and
            // text.
            return (DeleteFolderResponseType)Invoke("DeleteFolder", new object[] { DeleteFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/CreateItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateItemResponse", Namespace = Ns.Messages)]
        public CreateItemResponseType CreateItem([XmlElement("CreateItem", Namespace = Ns.Messages)] CreateItemType CreateItem1)
        {
            // The replies are ItemInfoResponseMessage entries listing the created items.
            return (CreateItemResponseType)Invoke("CreateItem", new object[] { CreateItem1 })[0];
        }
    }

    #endregion
}
