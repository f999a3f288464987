/*
 * Reads a report node into a MessageType with item class REPORT, copying the first From address
 * and every To recipient, and passes an empty extended-property list to the item; GetXml returns
 * only a bare Activity element.
 */
using System.Xml;
using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlReportParser: XmlParser
    {
        public XmlReportParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Report;
            m_parserTag = "Report";
            m_classType = "REPORT";
            verES = ver;
        }

        public override XmlParser.ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            MessageType message = item as MessageType;
            message.ItemClass = m_classType;

            //From
            XmlNode xmlEmail = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlEmail != null)
            {
                EmailAddressType ea = GetEmailAddress(xmlEmail);
                if (ea != null)
                {
                    message.From = new SingleRecipientType();
                    message.From.Item = ea;
                }
            }

            //Recipients
            XmlNodeList xmlTo = m_node.SelectNodes("ToRecipients/EmailAddress");
            // To addresses keep document order; unlike From, a null GetEmailAddress result is
            // stored in the array as it is.
            if (xmlTo.Count > 0)
            {
                message.ToRecipients = new EmailAddressType[xmlTo.Count];
                for (int i = 0; i < xmlTo.Count; i++)
                {
                    message.ToRecipients[i] = GetEmailAddress(xmlTo[i]);
                }
            }
            
            // No properties are added to this list before it is handed to AddExtendedPropsToItem.
            List<ExtendedPropertyType> xproperties = new List<ExtendedPropertyType>();
            AddExtendedPropsToItem(ref item, xproperties);

            return ParserError.OK;
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // No field of the item is written; the result is an empty Activity element created by
            // m_XmlDoc and not yet attached.
            return m_XmlDoc.CreateElement("Activity");
        }
    }
}
