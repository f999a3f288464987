/*
 * Converts sticky notes between XML and a MessageType with item class IPM.StickyNote.
 * GetProperties copies the first From address and all To recipients. It then stores each note
 * element that is present (color, height, left, top, width) as an Integer named property in one
 * property set given by a GUID string. GetXml reads those properties back by id into an Activity
 * element, so the ids used in both methods must match.
 */
using System.Xml;
using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlStickyNoteParser : XmlParser
    {
        public XmlStickyNoteParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "StickyNote";
            m_classType = "IPM.StickyNote";
            verES = ver;
        }

        public override XmlParser.ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            MessageType message = item as MessageType;
            // value starts as null and is read only inside a branch whose TryToGetNodeValue call
            // returned true.
            string value = null;

            message.ItemClass = m_classType;

            //From
            XmlNode xmlEmail = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlEmail != null)
            {
                EmailAddressType ea = GetEmailAddress(xmlEmail);
                if (ea != null)
                {
                    message.From = new ExchangeWebServices.SingleRecipientType();
                    message.From.Item = ea;
                }
            }

            //Recipients
            XmlNodeList xmlTo = m_node.SelectNodes("ToRecipients/EmailAddress");
            // Allocated only when at least one address exists; entries follow document order and
            // may hold a null GetEmailAddress result.
            if (xmlTo.Count > 0)
            {
                message.ToRecipients = new ExchangeWebServices.EmailAddressType[xmlTo.Count];
                for (int i = 0; i < xmlTo.Count; i++)
                {
                    message.ToRecipients[i] = GetEmailAddress(xmlTo[i]);
                }
            }

            List<ExtendedPropertyType> xproperties = new List<ExtendedPropertyType>();
            // The element text goes in unchanged as an Integer value; each of the five elements is
            // optional, and absent ones add nothing.
            if (TryToGetNodeValue(ref value, "NoteColor", m_node))
                xproperties.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B00, ExchangeWebServices.MapiPropertyTypeType.Integer, value));
            
            if (TryToGetNodeValue(ref value, "NoteHeight", m_node))
                xproperties.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B02, ExchangeWebServices.MapiPropertyTypeType.Integer, value));
            
            if (TryToGetNodeValue(ref value, "NoteLeft", m_node))
                xproperties.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B04, ExchangeWebServices.MapiPropertyTypeType.Integer, value));
            
            if (TryToGetNodeValue(ref value, "NoteTop", m_node))
                xproperties.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B05, ExchangeWebServices.MapiPropertyTypeType.Integer, value));
            
            if (TryToGetNodeValue(ref value, "NoteWidth", m_node))
                xproperties.Add(this.CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B03, ExchangeWebServices.MapiPropertyTypeType.Integer, value));

            AddExtendedPropsToItem(ref item, xproperties);

            return ParserError.OK;
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // The root is an Activity element from m_XmlDoc with no parent; children appear only
            // for properties that were found.
            XmlNode xnNode = m_XmlDoc.CreateElement("Activity");
            ExtendedPropertyType xpValue = null;

            // Lookups pass only the numeric id, not the property-set GUID used when writing.
            // Children come out in the order color, height, width, left, top rather than the order
            // they are read in.
            xpValue = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B00);
            if (xpValue != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("NoteColor")).InnerText = (string)xpValue.Item;

            xpValue = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B02);
            if (xpValue != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("NoteHeight")).InnerText = (string)xpValue.Item;

            xpValue = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B03);
            if (xpValue != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("NoteWidth")).InnerText = (string)xpValue.Item;

            xpValue = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B04);
            if (xpValue != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("NoteLeft")).InnerText = (string)xpValue.Item;

            xpValue = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B05);
            if (xpValue != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("NoteTop")).InnerText = (string)xpValue.Item;

            return xnNode;
        }
    }
}
