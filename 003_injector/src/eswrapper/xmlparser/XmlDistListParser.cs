/*
 * Converts distribution-list items between XML and the web-service item types. The constructor
 * sets the parser tag, item class and service version on the shared base fields. GetProperties
 * then fills a DistributionListType from the current node, with one MemberType per Members/Member
 * child, and turns an optional From address into sender extended properties. GetXml builds the
 * reverse DistList element, so the element names used by both methods must stay in step for a
 * written list to be read back.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for distribution-list items: reads a DistList node into a DistributionListType,
    /// and GetXml writes one back.
    /// </summary>
    class XmlDistListParser : XmlParser
    {
        /// <summary>
        /// Both arguments are optional; with the default null node, GetProperties returns NoNode
        /// while m_node stays null.
        /// </summary>
        public XmlDistListParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.DistList;
            m_parserTag = "DistList";
            m_classType = "IPM.DistList";
            verES = ver;
        }

        public override XmlParser.ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            // The item must already be a DistributionListType: as gives null for any other type,
            // and the next line would throw.
            DistributionListType distList = item as DistributionListType;
            distList.ItemClass = m_classType;

            string value = "";
            distList.DisplayName = TryToGetNodeValue("FileAs", m_node);

            XmlNodeList xmlMembers = m_node.SelectNodes("Members/Member");
            // Members is only replaced when at least one Member exists; with none, whatever
            // Members the item already held is left as it was.
            if (xmlMembers.Count > 0)
            {
                // The array length equals the node count and idx follows document order, so the
                // third Member in the XML lands at index 2.
                distList.Members = new MemberType[xmlMembers.Count];
                for (int idx = 0; idx < xmlMembers.Count; ++idx)
                {
                    XmlNode memberNode = xmlMembers[idx];
                    MemberType member = new MemberType();

                    member.Key = TryToGetNodeValue("Key", memberNode);

                    // StatusSpecified stays false when Status is absent, and GetXml uses that flag
                    // to decide whether to write a Status element.
                    if (TryToGetNodeValue(ref value, "Status", memberNode))
                    {
                        member.Status = GetEnumByName<MemberStatusType>(value);
                        member.StatusSpecified = true;
                    }

                    // mailboxNode is null when a member has no Mailbox child, and the lookups below
                    // receive that null node.
                    XmlNode mailboxNode = memberNode.SelectSingleNode("Mailbox");
                    // A Mailbox object is created for every member, even one without a Mailbox
                    // element, and MailboxTypeSpecified is set to true whether or not a
                    // MailboxType value was found.
                    member.Mailbox = new EmailAddressType();
                    member.Mailbox.EmailAddress = TryToGetNodeValue("Address", mailboxNode);
                    member.Mailbox.MailboxType = GetEnumByName<injector.ExchangeWebServices.MailboxTypeType>(TryToGetNodeValue("MailboxType", mailboxNode));
                    member.Mailbox.MailboxTypeSpecified = true;
                    member.Mailbox.Name = TryToGetNodeValue("Name", mailboxNode);
                    member.Mailbox.RoutingType = TryToGetNodeValue("RoutingType", mailboxNode);
                    distList.Members[idx] = member;
                }
            }

            List<injector.ExchangeWebServices.ExtendedPropertyType> xproperties = new List<ExtendedPropertyType>();
            // Only the first From/EmailAddress is used. When GetEmailAddress yields an address,
            // its address and name go to the sender address and sender name properties, and the
            // name is also stored under property id 66.
            XmlNode xmlFrom = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlFrom != null)
            {
                EmailAddressType ea = this.GetEmailAddress(xmlFrom);
                if (ea != null)
                {
                    xproperties.Add(this.CreateExtendedProperty((int)MapiProperties.PidTagSenderEmailAddress, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.EmailAddress));
                    xproperties.Add(this.CreateExtendedProperty((int)MapiProperties.PidTagSenderName, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.Name));
                    xproperties.Add(this.CreateExtendedProperty(66, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.Name));
                }
            }
            this.AddExtendedPropsToItem(ref item, xproperties);

            return ParserError.OK;
        }

        /// <summary>
        /// Writes the list as GetProperties reads it: a DistList element with FileAs and its Members.
        /// </summary>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            DistributionListType distList = item as DistributionListType;
            // The element is created by m_XmlDoc but not attached to any parent; the caller
            // decides where it goes.
            XmlNode xnNode = m_XmlDoc.CreateElement("DistList");

            if (distList.DisplayName != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("FileAs")).InnerText = distList.DisplayName;

            if (distList.Members != null && distList.Members.Length > 0)
            {
                XmlNode xnMembers = xnNode.AppendChild(m_XmlDoc.CreateElement("Members"));
                // Key is written for every member. Status is written only when StatusSpecified is
                // true, as its enum name through ToString. The Mailbox block is written only when
                // Mailbox is not null, and it always includes MailboxType.
                foreach (MemberType member in distList.Members)
                {
                    XmlNode xnMember = xnMembers.AppendChild(m_XmlDoc.CreateElement("Member"));
                    xnMember.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = member.Key;
                    if (member.StatusSpecified)
                        xnMember.AppendChild(m_XmlDoc.CreateElement("Status")).InnerText = member.Status.ToString();
                    if (member.Mailbox != null)
                    {
                        XmlNode xnMailbox = xnMember.AppendChild(m_XmlDoc.CreateElement("Mailbox"));
                        xnMailbox.AppendChild(m_XmlDoc.CreateElement("Address")).InnerText = member.Mailbox.EmailAddress;
                        xnMailbox.AppendChild(m_XmlDoc.CreateElement("MailboxType")).InnerText = member.Mailbox.MailboxType.ToString();
                        xnMailbox.AppendChild(m_XmlDoc.CreateElement("Name")).InnerText = member.Mailbox.Name;
                        xnMailbox.AppendChild(m_XmlDoc.CreateElement("RoutingType")).InnerText = member.Mailbox.RoutingType;
                    }
                }
            }
            return xnNode;
        }
    }
}
