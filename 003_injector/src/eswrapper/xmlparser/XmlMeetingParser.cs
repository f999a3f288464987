/*
 * Reads a meeting node into a MessageType whose item class is set to IPM.Appointment.
 * GetProperties first turns each optional scalar element into an extended property and attaches
 * the whole list to the item. Each property is either a named property in a property set given by
 * a GUID string or, for StartDate and EndDate, one addressed by id alone. It then copies the
 * sender, from address, read state and the four recipient lists onto the message. GetXml has no
 * reverse mapping and throws whenever it is called.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlMeetingParser : XmlParserWithRecurrence
    {
        public XmlMeetingParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Meeting;
            m_parserTag = "Meeting";
            m_classType = "IPM.Appointment";
            verES = ver;
        }

        public override XmlParser.ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            // The item must be a MessageType; for any other type as returns null and the ItemClass
            // assignment throws.
            MessageType message = item as MessageType;
            message.ItemClass = m_classType;

            // value is shared by every lookup below; each branch reads it only right after
            // TryToGetNodeValue has returned true for that element.
            string value = "";
            List<ExtendedPropertyType> xproperties = new List<ExtendedPropertyType>();
            if (TryToGetNodeValue(ref value, "Location", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8208, MapiPropertyTypeType.String, value));

            // Integer-typed properties here receive the element text unchanged; no parsing happens
            // at this point.
            if (TryToGetNodeValue(ref value, "ConferenceType", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8241, MapiPropertyTypeType.Integer, value));

            // The flag is stored as a number in the XML. Convert.ToInt32 parses it and any
            // non-zero value becomes true, so "1" gives "true" and "0" gives "false" after
            // ToLower. Text that is not an integer throws FormatException.
            if (TryToGetNodeValue(ref value, "ReminderIsSet", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8503, MapiPropertyTypeType.Boolean, Convert.ToBoolean(Convert.ToInt32(value)).ToString().ToLower()));
            
            // Every date element is parsed with de-DE rules, so the day comes before the month. It
            // is then rewritten as year-month-day, a literal T, hour:minute:second and a literal
            // Z. The Z is plain text, so the parsed value is not converted to UTC, and unparseable
            // text throws FormatException. This one is stored as a String property, while the
            // other dates use SystemTime.
            if (TryToGetNodeValue(ref value, "ReminderTime", m_node))
                xproperties.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x801D, MapiPropertyTypeType.String, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            // StartDate and EndDate use the overload that takes only a property id, with no
            // property-set GUID.
            if (TryToGetNodeValue(ref value, "StartDate", m_node))
                xproperties.Add(CreateExtendedProperty(0x60, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "EndDate", m_node))
                xproperties.Add(CreateExtendedProperty(0x61, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "AppointmentStart", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820D, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "AppointmentEnd", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x820E, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "AppointmentState", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8217, MapiPropertyTypeType.Integer, value));

            if (TryToGetNodeValue(ref value, "Class", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x85d8, MapiPropertyTypeType.String, value));

            if (TryToGetNodeValue(ref value, "AppointmentMessageClass", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x0024, MapiPropertyTypeType.String, value));

            if (TryToGetNodeValue(ref value, "TaskModeId", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8518, MapiPropertyTypeType.Integer, value));

            if (TryToGetNodeValue(ref value, "MeetingType", m_node))
                xproperties.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x0026, MapiPropertyTypeType.Integer, value));

            if (TryToGetNodeValue(ref value, "CommonStart", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8516, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "CommonEnd", m_node))
                xproperties.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046", 0x8517, MapiPropertyTypeType.SystemTime, DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));

            if (TryToGetNodeValue(ref value, "Where", m_node))
                xproperties.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 0x0002, MapiPropertyTypeType.String, value));

            // Unlike ReminderIsSet, this value is passed through as written, with no 0/1
            // conversion.
            if (TryToGetNodeValue(ref value, "IsAllDayEvent", m_node))
                xproperties.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8215, MapiPropertyTypeType.Boolean, value));

            XmlNode xmlEmail = null;

            AddExtendedPropsToItem(ref item, xproperties);

            //Sender
            xmlEmail = m_node.SelectSingleNode("Sender/EmailAddress");
            // Sender and From take only the first matching EmailAddress, and Item is assigned
            // whatever GetEmailAddress returns, null included, since no check is made here.
            if (xmlEmail != null)
            {
                message.Sender = new SingleRecipientType();
                message.Sender.Item = GetEmailAddress(xmlEmail);
            }

            //From
            xmlEmail = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlEmail != null)
            {
                message.From = new SingleRecipientType();
                message.From.Item = GetEmailAddress(xmlEmail);
            }

            //IsRead
            xmlEmail = m_node.SelectSingleNode("IsRead");
            // IsRead is set only when the element exists; then only the exact text "1" means read,
            // and any other text, such as "true", means unread.
            if (xmlEmail != null)
            {
                message.IsRead = xmlEmail.InnerText == "1" ? true : false;
                message.IsReadSpecified = true;
            }

            //Recipients
            XmlNodeList xmlTo = m_node.SelectNodes("ToRecipients/EmailAddress");
            // Each recipient list is allocated only when it has entries. It is filled in document
            // order with one GetEmailAddress result per EmailAddress child, and null results are
            // stored as they are.
            if (xmlTo.Count > 0)
            {
                message.ToRecipients = new EmailAddressType[xmlTo.Count];
                for (int i = 0; i < xmlTo.Count; i++)
                {
                    message.ToRecipients[i] = GetEmailAddress(xmlTo[i]);
                }
            }

            //ReplyTo
            XmlNodeList xmlReplyTo = m_node.SelectNodes("ReplyTo/EmailAddress");
            if (xmlReplyTo.Count > 0)
            {
                message.ReplyTo = new EmailAddressType[xmlReplyTo.Count];
                for (int i = 0; i < xmlReplyTo.Count; i++)
                {
                    message.ReplyTo[i] = GetEmailAddress(xmlReplyTo[i]);
                }
            }

            //CcRecipients
            XmlNodeList xmlCcList = m_node.SelectNodes("CcRecipients/EmailAddress");
            // Cc and Bcc test Count != 0 instead of > 0; for a node count the two are the same.
            if (xmlCcList.Count != 0)
            {
                message.CcRecipients = new EmailAddressType[xmlCcList.Count];
                for (int i = 0; i < xmlCcList.Count; i++)
                {
                    message.CcRecipients[i] = GetEmailAddress(xmlCcList[i]);
                }
            }

            //BccRecipients
            XmlNodeList xmlBccList = m_node.SelectNodes("BccRecipients/EmailAddress");
            if (xmlBccList.Count != 0)
            {
                message.BccRecipients = new EmailAddressType[xmlBccList.Count];
                for (int i = 0; i < xmlBccList.Count; i++)
                {
                    message.BccRecipients[i] = GetEmailAddress(xmlBccList[i]);
                }
            }
            return ParserError.OK;
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // Calling this always throws, so meetings can be read from XML but not written back.
            throw new Exception("XmlMeetingParser.GetXml() no implementation");
        }
    }
}
