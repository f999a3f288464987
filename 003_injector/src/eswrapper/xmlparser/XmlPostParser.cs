/*
 * Reads a post node into a PostItemType with item class IPM.Post, copying the first Sender and
 * From addresses and the read flag; GetXml is not implemented and throws.
 */
using System;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    class XmlPostParser: XmlParser
    {
        public XmlPostParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Post;
            m_parserTag = "Post";
            m_classType = "IPM.Post";
            verES = ver;
        }

        public override XmlParser.ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            // The item must be a PostItemType; any other type makes post null and the next line
            // throw.
            ExchangeWebServices.PostItemType post = item as ExchangeWebServices.PostItemType;
            post.ItemClass = m_classType;

            //Sender
            XmlNode xmlEmail = null;
            xmlEmail = m_node.SelectSingleNode("Sender/EmailAddress");
            // Sender and From are set only when the node exists and GetEmailAddress returns an
            // address, so a null result leaves the field untouched.
            if (xmlEmail != null)
            {
                ExchangeWebServices.EmailAddressType ea = GetEmailAddress(xmlEmail);
                if (ea != null)
                {
                    post.Sender = new ExchangeWebServices.SingleRecipientType();
                    post.Sender.Item = ea;
                }
            }
            
            //From
            xmlEmail = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlEmail != null)
            {
                ExchangeWebServices.EmailAddressType ea = GetEmailAddress(xmlEmail);
                if (ea != null)
                {
                    post.From = new ExchangeWebServices.SingleRecipientType();
                    post.From.Item = ea;
                }
            }

            // IsRead is always marked as specified. Only the text "1" counts as read, so a missing
            // element, "0" or "true" all give false.
            post.IsRead = GetNodeValueIfExist("IsRead", m_node, null) == "1" ? true : false;
            post.IsReadSpecified = true;

            return ParserError.OK;
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            throw new Exception("No method found. XmlPostParser::GetXml()");
        }
    }
}
