/*
 * Turns an item into an XML string. CreateXml starts a new XmlDocument with a UTF-8 declaration,
 * asks an XmlItemParser for the item's node, appends that node and returns the document's
 * OuterXml. Any exception is traced and rethrown as EswException, with the original kept as the
 * inner exception.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace injector.eswrapper.xmlparser
{
    class XmlCreator : BaseXmlParser
    {
        public string CreateXml(ExchangeWebServices.ItemType item, ESMailboxManager mailbox)
        {
            try
            {
                m_MailBox = mailbox;

                // A fresh document on each call keeps output from earlier calls from building up.
                m_XmlDoc = new XmlDocument();

                var xmlParser = new XmlItemParser(null, ExchangeVersion.ES2016);

                var decNode = m_XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                m_XmlDoc.AppendChild(decNode);

                m_XmlDoc.AppendChild(xmlParser.GetXml(item));

                return m_XmlDoc.OuterXml;
              }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                throw  new EswException(e.Message,e);
            }
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            return null;
        }
    }
}
