using System;
using System.Collections.Generic;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// A parser of one element of the item XML: m_node is the element its tag names (Contact, Meeting, ...) in the Item.
    /// </summary>
    abstract class XmlParser : BaseXmlParser
    {
        public enum ParserError
        {
            OK,
            NoNode
        }

        internal XmlNode m_node;
        internal string m_parserTag;
        protected ItemTypesEnum m_parserType;
        protected string m_classType;
        protected ExchangeVersion verES;

        public void SetNode(XmlNode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Creates the EWS item of the parser's kind and fills it from the node.
        /// </summary>
        public virtual ItemType GetItem()
        {
            ItemType item;
            switch (m_parserType)
            {
                case ItemTypesEnum.Contact:
                    item = new ContactItemType();
                    break;
                case ItemTypesEnum.DistList:
                    item = new DistributionListType();
                    break;
                case ItemTypesEnum.Post:
                    item = new PostItemType();
                    break;
                default:
                    item = new MessageType();
                    break;
            }
            GetProperties(ref item);
            return item;
        }

        public abstract ParserError GetProperties(ref ItemType item);

        /// <summary>
        /// The text of the element at the path under node; null when node or the element is missing.
        /// </summary>
        public string TryToGetNodeValue(string name, XmlNode node)
        {
            XmlNode found = node == null ? null : node.SelectSingleNode(name);
            return found == null ? null : found.InnerText;
        }

        /// <summary>
        /// True and the text in value when the element exists; value stays as it was otherwise.
        /// </summary>
        public bool TryToGetNodeValue(ref string value, string name, XmlNode node)
        {
            string found = TryToGetNodeValue(name, node);
            if (found == null)
            {
                return false;
            }
            value = found;
            return true;
        }

        public string GetNodeValueIfExist(string name, XmlNode node, string defaultValue)
        {
            return TryToGetNodeValue(name, node) ?? defaultValue;
        }

        /// <summary>
        /// The enum value of the name (case ignored); the first value for a missing name.
        /// </summary>
        public T GetEnumByName<T>(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return default(T);
            }
            return (T)Enum.Parse(typeof(T), name.Trim(), true);
        }

        /// <summary>
        /// A tagged property (id below 0x8000).
        /// </summary>
        public ExtendedPropertyType CreateExtendedProperty(int tag, MapiPropertyTypeType type, object value)
        {
            var uri = new PathToExtendedFieldType { PropertyTag = "0x" + tag.ToString("X4"), PropertyType = type };
            return new ExtendedPropertyType { ExtendedFieldURI = uri, Item = value };
        }

        /// <summary>
        /// A named property given by its property set and numeric id.
        /// </summary>
        public ExtendedPropertyType CreateExtendedProperty(string guid, int id, MapiPropertyTypeType type, object value)
        {
            var uri = new PathToExtendedFieldType { PropertySetId = guid, PropertyId = id, PropertyIdSpecified = true, PropertyType = type };
            return new ExtendedPropertyType { ExtendedFieldURI = uri, Item = value };
        }

        /// <summary>
        /// A named property given by its property set and name.
        /// </summary>
        public ExtendedPropertyType CreateExtendedProperty(string guid, string name, MapiPropertyTypeType type, object value)
        {
            var uri = new PathToExtendedFieldType { PropertySetId = guid, PropertyName = name, PropertyType = type };
            return new ExtendedPropertyType { ExtendedFieldURI = uri, Item = value };
        }

        public void AddExtendedPropsToItem(ref ItemType item, List<ExtendedPropertyType> properties)
        {
            AddExtendedPropsToItem(ref item, properties == null ? null : properties.ToArray());
        }

        public void AddExtendedPropsToItem(ref ItemType item, ExtendedPropertyType[] properties)
        {
            if (properties == null || properties.Length == 0)
            {
                return;
            }
            var all = new List<ExtendedPropertyType>();
            if (item.ExtendedProperty != null)
            {
                all.AddRange(item.ExtendedProperty);
            }
            all.AddRange(properties);
            item.ExtendedProperty = all.ToArray();
        }

        /// <summary>
        /// The address of an element with Name, Address, RoutingType and MailboxType children; null when it has
        /// neither name nor address.
        /// </summary>
        public EmailAddressType GetEmailAddress(XmlNode node)
        {
            string name = TryToGetNodeValue("Name", node);
            string address = TryToGetNodeValue("Address", node);
            if (name == null && address == null)
            {
                return null;
            }
            var email = new EmailAddressType { Name = name, EmailAddress = address, RoutingType = TryToGetNodeValue("RoutingType", node) };
            string type = null;
            if (TryToGetNodeValue(ref type, "MailboxType", node))
            {
                email.MailboxType = GetEnumByName<MailboxTypeType>(type);
                email.MailboxTypeSpecified = true;
            }
            return email;
        }

        public ItemTypesEnum GetItemType(XmlNode node)
        {
            return node == null ? ItemTypesEnum.Item : GetEnumByName<ItemTypesEnum>(node.InnerText);
        }

        /// <summary>
        /// The ItemType name of a live item, as the parsers of that kind read it back.
        /// </summary>
        public string GetTypeOfItem(ItemType item)
        {
            string itemClass = item.ItemClass ?? "";
            ItemTypesEnum type = item is MessageType ? ItemTypesEnum.Message : ItemTypesEnum.Item;
            if (item is ContactItemType)
                type = ItemTypesEnum.Contact;
            else if (item is DistributionListType)
                type = ItemTypesEnum.DistList;
            else if (item is PostItemType)
                type = ItemTypesEnum.Post;
            else if (itemClass.StartsWith("IPM.StickyNote"))
                type = ItemTypesEnum.Note;
            else if (itemClass.ToUpper().Contains("REPORT"))
                type = ItemTypesEnum.Report;
            else if (itemClass.StartsWith("IPM.Appointment") || itemClass.StartsWith("IPM.Schedule"))
                type = ItemTypesEnum.Meeting;
            else if (itemClass.StartsWith("IPM.Sharing"))
                type = ItemTypesEnum.Sharing;
            return type.ToString();
        }

        public ESMailboxManager GetMailboxManager()
        {
            return m_MailBox;
        }
    }

    /// <summary>
    /// Base of the parsers of calendar items.
    /// </summary>
    abstract class XmlParserWithRecurrence : XmlParser
    {
    }
}
