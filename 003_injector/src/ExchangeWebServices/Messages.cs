using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// The requests, responses and service binding of the Exchange Web Services proxy (messages.xsd, Services.wsdl) for the
// operations ESWrapper calls: GetFolder, FindFolder, CreateFolder, CreateItem.
namespace injector.ExchangeWebServices
{
    #region Requests

    [XmlInclude(typeof(GetFolderType)), XmlInclude(typeof(FindFolderType)), XmlInclude(typeof(CreateFolderType)), XmlInclude(typeof(CreateItemType))]
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public abstract class BaseRequestType
    {
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class GetFolderType : BaseRequestType
    {
        public FolderResponseShapeType FolderShape;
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
        [XmlAttribute]
        public FolderQueryTraversalType Traversal;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateFolderType : BaseRequestType
    {
        public TargetFolderIdType ParentFolderId;
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), Namespace = Ns.Types, IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderType[] Folders;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class CreateItemType : BaseRequestType
    {
        public TargetFolderIdType SavedItemFolderId;
        public NonEmptyArrayOfAllItemsType Items;
        [XmlAttribute]
        public MessageDispositionType MessageDisposition;
        [XmlIgnore]
        public bool MessageDispositionSpecified;
        [XmlAttribute]
        public CalendarItemCreateOrDeleteOperationType SendMeetingInvitations;
        [XmlIgnore]
        public bool SendMeetingInvitationsSpecified;
    }

    [Serializable, XmlType(Namespace = Ns.Types)]
    public class NonEmptyArrayOfAllItemsType
    {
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
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class BaseResponseMessageType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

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
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("CreateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlElement("CreateItemResponseMessage", typeof(ItemInfoResponseMessageType))]
        [XmlElement("FindFolderResponseMessage", typeof(FindFolderResponseMessageType))]
        [XmlElement("GetFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public ResponseMessageType[] Items;
        [XmlElement("ItemsElementName"), XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;
    }

    [Serializable, XmlType(Namespace = Ns.Messages, IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        CreateFolderResponseMessage,
        CreateItemResponseMessage,
        FindFolderResponseMessage,
        GetFolderResponseMessage
    }

    [XmlInclude(typeof(ItemInfoResponseMessageType)), XmlInclude(typeof(FolderInfoResponseMessageType))]
    [XmlInclude(typeof(FindFolderResponseMessageType))]
    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class ResponseMessageType
    {
        public string MessageText;
        public ResponseCodeType ResponseCode;
        [XmlIgnore]
        public bool ResponseCodeSpecified;
        public int DescriptiveLinkKey;
        [XmlIgnore]
        public bool DescriptiveLinkKeySpecified;
        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [Serializable, XmlType(Namespace = Ns.Messages)]
    public class ItemInfoResponseMessageType : ResponseMessageType
    {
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
        public FindFolderParentType RootFolder;
    }

    #endregion

    #region Binding

    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Ns.Messages)]
    [XmlInclude(typeof(BaseRequestType)), XmlInclude(typeof(BaseFolderIdType)), XmlInclude(typeof(BaseFolderType))]
    [XmlInclude(typeof(ResponseMessageType)), XmlInclude(typeof(BaseEmailAddressType)), XmlInclude(typeof(BasePathToElementType))]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        public ExchangeImpersonationType ExchangeImpersonation;
        public RequestServerVersion RequestServerVersionValue;
        public ServerVersionInfo ServerVersionInfoValue;

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/GetFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetFolderResponse", Namespace = Ns.Messages)]
        public GetFolderResponseType GetFolder([XmlElement("GetFolder", Namespace = Ns.Messages)] GetFolderType GetFolder1)
        {
            return (GetFolderResponseType)Invoke("GetFolder", new object[] { GetFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/FindFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindFolderResponse", Namespace = Ns.Messages)]
        public FindFolderResponseType FindFolder([XmlElement("FindFolder", Namespace = Ns.Messages)] FindFolderType FindFolder1)
        {
            return (FindFolderResponseType)Invoke("FindFolder", new object[] { FindFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/CreateFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateFolderResponse", Namespace = Ns.Messages)]
        public CreateFolderResponseType CreateFolder([XmlElement("CreateFolder", Namespace = Ns.Messages)] CreateFolderType CreateFolder1)
        {
            return (CreateFolderResponseType)Invoke("CreateFolder", new object[] { CreateFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
        [SoapDocumentMethod(Ns.Messages + "/CreateItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateItemResponse", Namespace = Ns.Messages)]
        public CreateItemResponseType CreateItem([XmlElement("CreateItem", Namespace = Ns.Messages)] CreateItemType CreateItem1)
        {
            return (CreateItemResponseType)Invoke("CreateItem", new object[] { CreateItem1 })[0];
        }
    }

    #endregion
}
