/*
 * Converts between an Attachment element and the service's attachment objects. GetAttachment
 * builds either an item attachment, whose Item element XmlItemParser reads with the same version,
 * or a file attachment from base64 Content, and then sets the shared fields. GetProperties appends
 * that attachment to an item. GetXml writes an item's attachments back as elements, recursing
 * through XmlItemParser for nested items.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for one CommonProps/Attachments/Attachment node: Name, ContentType, ContentId, IsInline and either
    /// Content (base64, a file attachment) or an Item (an item attachment, in the item XML format).
    /// </summary>
    class XmlAttachmentParser : XmlParser
    {
        public XmlAttachmentParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserTag = "Attachment";
            verES = ver;
        }

        /// <summary>
        /// The attachment of the node; null when it has neither content nor item.
        /// </summary>
        public AttachmentType GetAttachment()
        {
            if (m_node == null)
                return null;

            AttachmentType attachment;
            XmlNode itemNode = m_node.SelectSingleNode("Item");
            string content = TryToGetNodeValue("Content", m_node);
            // An Item element takes precedence: when both Item and Content are present, Content is
            // ignored.
            if (itemNode != null)
            {
                attachment = new ItemAttachmentType { Item = new XmlItemParser(itemNode, verES).GetItem() };
            }
            else if (content != null)
            {
                // Convert.FromBase64String throws FormatException on text that is not valid
                // base64; the exception is not caught here.
                attachment = new FileAttachmentType { Content = Convert.FromBase64String(content) };
            }
            else
            {
                return null;
            }
            attachment.Name = TryToGetNodeValue("Name", m_node);
            attachment.ContentType = TryToGetNodeValue("ContentType", m_node);
            attachment.ContentId = TryToGetNodeValue("ContentId", m_node);
            string inline = null;
            // IsInline is set only when the element yields a value; "1" means true and any other
            // text false, and IsInlineSpecified marks that a value was given.
            if (TryToGetNodeValue(ref inline, "IsInline", m_node))
            {
                attachment.IsInline = inline == "1";
                attachment.IsInlineSpecified = true;
            }
            return attachment;
        }

        /// <summary>
        /// Adds the node's attachment to the item.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            AttachmentType attachment = GetAttachment();
            if (attachment == null)
                return ParserError.NoNode;
            // Copies the existing attachments, or an empty array when there are none, and adds
            // this one at the end; the array is replaced rather than changed in place.
            var list = new List<AttachmentType>(item.Attachments ?? new AttachmentType[0]) { attachment };
            item.Attachments = list.ToArray();
            return ParserError.OK;
        }

        public override XmlNode GetXml(ItemType item)
        {
            XmlNode attachmentsNode = m_XmlDoc.CreateElement("Attachments");
            foreach (AttachmentType attachment in item.Attachments)
            {
                XmlNode node = attachmentsNode.AppendChild(m_XmlDoc.CreateElement("Attachment"));
                node.AppendChild(m_XmlDoc.CreateElement("Name")).InnerText = attachment.Name;
                node.AppendChild(m_XmlDoc.CreateElement("ContentType")).InnerText = attachment.ContentType;
                // IsInline is written only when specified, as "1" or "0", the form GetAttachment
                // reads back.
                if (attachment.IsInlineSpecified)
                    node.AppendChild(m_XmlDoc.CreateElement("IsInline")).InnerText = attachment.IsInline ? "1" : "0";
                var file = attachment as FileAttachmentType;
                if (file != null && file.Content != null)
                    node.AppendChild(m_XmlDoc.CreateElement("Content")).InnerText = Convert.ToBase64String(file.Content);
                var itemAttachment = attachment as ItemAttachmentType;
                if (itemAttachment != null && itemAttachment.Item != null)
                    node.AppendChild(new XmlItemParser(null, verES).GetXml(itemAttachment.Item));
            }
            return attachmentsNode;
        }
    }
}
