/*
 * Fills a MessageType from the Message element set on the parser: class IPM.Note, the sender and
 * From addresses, the read flag and the four recipient lists. It expects the item passed to
 * GetProperties to be a MessageType. GetXml has no XML form and always throws.
 */
using System;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for messages: reads a Message node into a MessageType with class IPM.Note.
    /// </summary>
    class XmlMessageParser : XmlParser
    {
        public XmlMessageParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Message;
            m_parserTag = "Message";
            m_classType = "IPM.Note";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            // With no Message element, nothing is set and NoNode is returned.
            if (m_node == null)
                return ParserError.NoNode;

            MessageType message = item as MessageType;
            message.ItemClass = m_classType;

            // Sender and From are assigned only when an address could be read, so a missing
            // element leaves any earlier value untouched.
            EmailAddressType email = GetEmailAddress(m_node.SelectSingleNode("Sender/EmailAddress"));
            if (email != null)
            {
                message.Sender = new SingleRecipientType { Item = email };
            }
            email = GetEmailAddress(m_node.SelectSingleNode("From/EmailAddress"));
            if (email != null)
            {
                message.From = new SingleRecipientType { Item = email };
            }
            string value = null;
            if (TryToGetNodeValue(ref value, "IsRead", m_node))
            {
                // Only the text "1" reads as true; IsReadSpecified records that the element was
                // present.
                message.IsRead = value == "1";
                message.IsReadSpecified = true;
            }
            // Each list is read from its EmailAddress children; a list with none is set to null,
            // not to an empty array.
            message.ToRecipients = GetEmailAddresses("ToRecipients");
            message.CcRecipients = GetEmailAddresses("CcRecipients");
            message.BccRecipients = GetEmailAddresses("BccRecipients");
            message.ReplyTo = GetEmailAddresses("ReplyTo");
            return ParserError.OK;
        }

        /// <summary>
        /// The addresses of the list element; null when it has none.
        /// </summary>
        private EmailAddressType[] GetEmailAddresses(string listName)
        {
            // Paths are relative to the Message element, for example ToRecipients/EmailAddress.
            XmlNodeList nodes = m_node.SelectNodes(listName + "/EmailAddress");
            if (nodes.Count == 0)
                return null;
            var list = new EmailAddressType[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                list[i] = GetEmailAddress(nodes[i]);
            }
            return list;
        }

        public override XmlNode GetXml(ItemType item)
        {
            // Like posts and meetings, messages are not written back to XML.
            throw new Exception("XmlMessageParser.GetXml() no implementation");
        }
    }
}
