using System;
using System.Xml;
using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for distribution-list items: reads a DistList node into a DistributionListType.
    /// GetXml writes a Contact element, not a distribution list.
    /// </summary>
    class XmlDistListParser : XmlParser
    {
        /// <summary>
        /// The node may be null here and set later. GetProperties returns NoNode until a node is
        /// present.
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
            // Without a node nothing is touched, so the item keeps whatever it already had.
            if (m_node == null)
                return ParserError.NoNode;

            // The "as" cast gives null for any item that is not a DistributionListType, and the
            // next line would then throw. Callers must pass a distribution list.
            DistributionListType distList = item as DistributionListType;
            distList.ItemClass = m_classType;

            // Shared buffer for the ref-style TryToGetNodeValue calls. It only holds a meaningful
            // value when that call returns true.
            string value = "";
            // The list's display name comes from the FileAs element, not from a DisplayName
            // element.
            distList.DisplayName = TryToGetNodeValue("FileAs", m_node);

            XmlNodeList xmlMembers = m_node.SelectNodes("Members/Member");
            // With no Member nodes, Members stays unset rather than becoming an empty array.
            if (xmlMembers.Count > 0)
            {
                // One slot per Member node, filled by index, so the member order follows the
                // document order.
                distList.Members = new MemberType[xmlMembers.Count];
                for (int idx = 0; idx < xmlMembers.Count; ++idx)
                {
                    XmlNode xmln = xmlMembers[idx];
                    MemberType xmlMember = new MemberType();

                    xmlMember.Key = TryToGetNodeValue("Key", xmln);

                    // Status is only marked as specified when the element exists. Otherwise the
                    // serializer leaves it out.
                    if (TryToGetNodeValue(ref value, "Status", xmln))
                    {
                        xmlMember.Status = GetEnumByName<MemberStatusType>(value);
                        xmlMember.StatusSpecified = true;
                    }

                    // xEmail is null when a member has no Mailbox child, and the lookups below
                    // receive that null node.
                    XmlNode xEmail = xmln.SelectSingleNode("Mailbox");
                    xmlMember.Mailbox = new EmailAddressType();
                    xmlMember.Mailbox.EmailAddress = TryToGetNodeValue("Address", xEmail);
                    // MailboxTypeSpecified is set without any check, so the value from
                    // GetEnumByName is always sent, even when the MailboxType element is absent.
                    xmlMember.Mailbox.MailboxType = GetEnumByName<injector.ExchangeWebServices.MailboxTypeType>(TryToGetNodeValue("MailboxType", xEmail));
                    xmlMember.Mailbox.MailboxTypeSpecified = true;
                    xmlMember.Mailbox.Name = TryToGetNodeValue("Name", xEmail);
                    xmlMember.Mailbox.RoutingType = TryToGetNodeValue("RoutingType", xEmail);
                    distList.Members[idx] = xmlMember;
                }
            }

            List<injector.ExchangeWebServices.ExtendedPropertyType> xproperties = new List<ExtendedPropertyType>();
            // The sender is stored only as raw MAPI properties, tag 0xC1F with the address and
            // tags 0xC1A and 66 (0x42) both with the display name. DistributionListType exposes no
            // From here.
            XmlNode xmlFrom = m_node.SelectSingleNode("From/EmailAddress");
            if (xmlFrom != null)
            {
                EmailAddressType ea = this.GetEmailAddress(xmlFrom);
                if (ea != null)
                {
                    xproperties.Add(this.CreateExtendedProperty(0xC1F, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.EmailAddress));
                    xproperties.Add(this.CreateExtendedProperty(0xC1A, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.Name));
                    xproperties.Add(this.CreateExtendedProperty(66, injector.ExchangeWebServices.MapiPropertyTypeType.String, ea.Name));
                }
            }
            // Called even when the list is empty, so the item gets the same handling whether or
            // not a From was given.
            this.AddExtendedPropsToItem(ref item, xproperties);

            return ParserError.OK;
        }

        /// <summary>
        /// Serializes a contact, not a distribution list. The item must be a ContactItemType or
        /// every member access below throws on null.
        /// </summary>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            ExchangeWebServices.ContactItemType contactItem = item as ExchangeWebServices.ContactItemType;
            XmlNode xnNode = m_XmlDoc.CreateElement("Contact");

            // Each field is written only when present, so absent fields are left out instead of
            // becoming empty elements.
            if (contactItem.AssistantName != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("AssistantName")).InnerText = contactItem.AssistantName;

            if (contactItem.BirthdaySpecified)
                xnNode.AppendChild(m_XmlDoc.CreateElement("Birthday")).InnerText =
                    contactItem.Birthday.ToString();

            if (contactItem.BusinessHomePage != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("BusinessHomePage")).InnerText = contactItem.BusinessHomePage;

            if (contactItem.Children != null && contactItem.Children.Length > 0)
            {
                XmlNode xnChilds = xnNode.AppendChild(m_XmlDoc.CreateElement("Children"));
                foreach (string child in contactItem.Children)
                    xnChilds.AppendChild(m_XmlDoc.CreateElement("Child")).InnerText = child;
            }

            if (contactItem.Companies != null && contactItem.Companies.Length > 0)
            {
                XmlNode xnCompanies = xnNode.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (string company in contactItem.Companies)
                    xnCompanies.AppendChild(m_XmlDoc.CreateElement("Company")).InnerText = company;
            }

            if (contactItem.CompanyName != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("CompanyName")).InnerText = contactItem.CompanyName;

            // Every name part is written once CompleteName exists. Null parts become empty
            // elements.
            if (contactItem.CompleteName != null)
            {
                XmlNode xnName = xnNode.AppendChild(m_XmlDoc.CreateElement("CompleteName"));
                xnName.AppendChild(m_XmlDoc.CreateElement("Firstname")).InnerText = contactItem.CompleteName.FirstName;
                xnName.AppendChild(m_XmlDoc.CreateElement("MiddleName")).InnerText = contactItem.CompleteName.MiddleName;
                xnName.AppendChild(m_XmlDoc.CreateElement("LastName")).InnerText = contactItem.CompleteName.LastName;
                xnName.AppendChild(m_XmlDoc.CreateElement("Nickname")).InnerText = contactItem.CompleteName.Nickname;
                xnName.AppendChild(m_XmlDoc.CreateElement("Suffix")).InnerText = contactItem.CompleteName.Suffix;
                xnName.AppendChild(m_XmlDoc.CreateElement("Title")).InnerText = contactItem.CompleteName.Title;
            }

            if (contactItem.Department != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("Department")).InnerText = contactItem.Department;

            // Dictionary entries are written as a Key/Value pair, with the key enum as its name.
            if (contactItem.EmailAddresses != null && contactItem.EmailAddresses.Length > 0)
            {
                XmlNode xnEmails = xnNode.AppendChild(m_XmlDoc.CreateElement("EmailAddresses"));
                foreach (EmailAddressDictionaryEntryType emailAdress in contactItem.EmailAddresses)
                {
                    XmlNode xxEmail = xnEmails.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    xxEmail.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = emailAdress.Key.ToString();
                    xxEmail.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = emailAdress.Value;
                }
            }

            if (contactItem.FileAs != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("FileAs")).InnerText = contactItem.FileAs;

            if (contactItem.FileAsMappingSpecified)
                xnNode.AppendChild(m_XmlDoc.CreateElement("FileAsMapping")).InnerText =
                    contactItem.FileAsMapping.ToString();

            if (contactItem.ImAddresses != null && contactItem.ImAddresses.Length > 0)
            {
                XmlNode xnIms = xnNode.AppendChild(m_XmlDoc.CreateElement("ImAddresses"));
                foreach (ImAddressDictionaryEntryType im in contactItem.ImAddresses)
                {
                    XmlNode xxIm = xnIms.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    xxIm.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = im.Key.ToString();
                    xxIm.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = im.Value;
                }
            }

            if (contactItem.JobTitle != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("JobTitle")).InnerText = contactItem.JobTitle;

            if (contactItem.Manager != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("Manager")).InnerText = contactItem.Manager;

            if (contactItem.OfficeLocation != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("OfficeLocation")).InnerText = contactItem.OfficeLocation;

            if (contactItem.PhoneNumbers != null && contactItem.PhoneNumbers.Length > 0)
            {
                XmlNode xnPhones = xnNode.AppendChild(m_XmlDoc.CreateElement("PhoneNumbers"));
                foreach (PhoneNumberDictionaryEntryType phone in contactItem.PhoneNumbers)
                {
                    XmlNode xxPhone = xnPhones.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    xxPhone.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = phone.Key.ToString();
                    xxPhone.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = phone.Value;
                }
            }

            // Address parts are written unconditionally. Null parts become empty elements, and
            // CountryOrRegion is written under the tag "Country".
            if (contactItem.PhysicalAddresses != null && contactItem.PhysicalAddresses.Length > 0)
            {
                XmlNode xnAddrs = xnNode.AppendChild(m_XmlDoc.CreateElement("PhysicalAddresses"));
                foreach (PhysicalAddressDictionaryEntryType address in contactItem.PhysicalAddresses)
                {
                    XmlNode xxAddr = xnAddrs.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = address.Key.ToString();
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("City")).InnerText = address.City;
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("Country")).InnerText = address.CountryOrRegion;
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("PostalCode")).InnerText = address.PostalCode;
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("State")).InnerText = address.State;
                    xxAddr.AppendChild(m_XmlDoc.CreateElement("Street")).InnerText = address.Street;
                }
            }

            if (contactItem.PostalAddressIndexSpecified)
                xnNode.AppendChild(m_XmlDoc.CreateElement("PostalAddressIndex")).InnerText =
                    contactItem.PostalAddressIndex.ToString();

            if (contactItem.Profession != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("Profession")).InnerText = contactItem.Profession;

            if (contactItem.SpouseName != null)
                xnNode.AppendChild(m_XmlDoc.CreateElement("SpouseName")).InnerText = contactItem.SpouseName;

            if (contactItem.WeddingAnniversarySpecified)
                xnNode.AppendChild(m_XmlDoc.CreateElement("WeddingAnniversary")).InnerText =
                    contactItem.WeddingAnniversary.ToString();

            return xnNode;
        }
    }
}
