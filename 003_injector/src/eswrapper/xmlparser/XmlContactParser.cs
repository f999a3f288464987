/*
 * Converts between Exchange Web Services contact items and an XML contact element, in both
 * directions. GetProperties reads the node passed to the constructor and fills a ContactItemType
 * from it. Name parts, dictionary lists (email, IM, phone, physical addresses), de-DE dates and
 * enum names all map onto the contact's fields, and the title and sender go into MAPI extended
 * properties. GetXml goes the other way, building a detached "Contact" element through m_XmlDoc in
 * the same layout, so its output can be fed back into GetProperties. A node must be set before
 * GetProperties runs, or it returns NoNode.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Contact-specific parser: fixes the tag "Contact" and stamps every parsed item with the class
    /// "IPM.Contact".
    /// </summary>
    class XmlContactParser : XmlParser
    {
        /// <summary>
        /// Both arguments are optional: with the default null node, GetProperties returns NoNode
        /// until a node is set, while GetXml works without one.
        /// </summary>
        public XmlContactParser(XmlNode node=null, ExchangeVersion ver= ExchangeVersion.ES2016)
        {
            SetNode(node);

            m_parserType = ItemTypesEnum.Contact;
            m_parserTag = "Contact";
            m_classType = "IPM.Contact";

            // verES gates version-dependent fields; the email entry Name is read only for versions
            // newer than ES2010.
            verES = ver;
        }

        /// <summary>
        /// Fills the passed item in place. Array fields are assigned only when the XML has at least
        /// one entry, so otherwise they keep whatever the item already held.
        /// </summary>
        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (null == m_node)
                return ParserError.NoNode;

            var contact = item as ExchangeWebServices.ContactItemType;

            // Set before any field is read, so even a contact with no child elements gets its item
            // class.
            contact.ItemClass = m_classType;
            //----------------
            //----------------
            string value = "";

            // value is a scratch string shared by every ref TryToGetNodeValue call below; each
            // branch uses it only right after a call that returned true.
            contact.AssistantName = TryToGetNodeValue("AssistantName", m_node);

            if (TryToGetNodeValue(ref value, "Birthday", m_node))
            {
                // Parsed as de-DE, matching what GetXml writes: "24.12.1980 00:00:00" becomes 24
                // December 1980. Text in another format makes DateTime.Parse throw
                // FormatException, which leaves this method.
                contact.Birthday = DateTime.Parse(value, new CultureInfo("de-DE", false));
                // The Specified flag must be set as well, or the value-type date is treated as
                // absent when the item is serialized.
                contact.BirthdaySpecified = true;
            }

            contact.BusinessHomePage = TryToGetNodeValue("BusinessHomePage", m_node);

            //------------
            var childNodes = m_node.SelectNodes("Children/Child");
            // Each Children/Child element's InnerText becomes one entry, in document order.
            if (childNodes.Count != 0)
            {
                contact.Children = new string[childNodes.Count];
                for (int i = 0; i < childNodes.Count; i++)
                    contact.Children[i] = childNodes[i].InnerText;
            }
            //------------
            var companyNodes = m_node.SelectNodes("Companies/Company");
            if (companyNodes.Count != 0)
            {
                contact.Companies = new string[companyNodes.Count];
                for (int i = 0; i < companyNodes.Count; i++)
                    contact.Companies[i] = companyNodes[i].InnerText;
            }
            //----------
            contact.CompanyName = TryToGetNodeValue("CompanyName", m_node);
            //------------
            var complNode = m_node.SelectSingleNode("CompleteName");
            // Name parts map as Firstname to GivenName, LastName to Surname and Suffix to
            // Generation. Title is also under CompleteName but is handled later as an extended
            // property.
            if (complNode != null)
            {
                contact.GivenName = TryToGetNodeValue("Firstname", complNode);
                contact.MiddleName = TryToGetNodeValue("MiddleName", complNode);
                contact.Surname = TryToGetNodeValue("LastName", complNode);
                contact.Nickname = TryToGetNodeValue("Nickname", complNode);
                contact.Generation = TryToGetNodeValue("Suffix", complNode);
            }
            //------------
            contact.Department = TryToGetNodeValue("Department", m_node);
            //----------
            var emailNodes = m_node.SelectNodes("EmailAddresses/DictionaryEntry");
            if (emailNodes.Count != 0)
            {
                // The array is sized to the number of DictionaryEntry elements, so entry i fills
                // slot i.
                contact.EmailAddresses = new ExchangeWebServices.EmailAddressDictionaryEntryType[emailNodes.Count];
                for (int i = 0; i < emailNodes.Count; i++)
                {
                    if (TryToGetNodeValue(ref value, "Key", emailNodes[i]))
                    {
                        contact.EmailAddresses[i] = new ExchangeWebServices.EmailAddressDictionaryEntryType();
                        contact.EmailAddresses[i].Value = TryToGetNodeValue("Value", emailNodes[i]);
                        // The Key text must be an enum member name such as "EmailAddress1", which
                        // is what GetXml writes through Key.ToString().
                        contact.EmailAddresses[i].Key = GetEnumByName<ExchangeWebServices.EmailAddressKeyType>(value);

                        // With the default ES2016 this branch runs and the entry's Name is read;
                        // for ES2010 and older it is skipped.
                        if (verES > ExchangeVersion.ES2010)
                            contact.EmailAddresses[i].Name = TryToGetNodeValue("Name", emailNodes[i]);
                    }
                }
            }
            //-------------
            contact.FileAs = TryToGetNodeValue("FileAs", m_node);


            if (TryToGetNodeValue(ref value, "FileAsMapping", m_node))
            {
                // The FileAsMapping text is converted by enum member name, as GetXml writes it
                // with ToString().
                contact.FileAsMapping = GetEnumByName<ExchangeWebServices.FileAsMappingType>(value);
                contact.FileAsMappingSpecified = true;
            }
            //------------
            var imadrNodes = m_node.SelectNodes("ImAddresses/DictionaryEntry");
            if (imadrNodes.Count != 0)
            {
                contact.ImAddresses = new ExchangeWebServices.ImAddressDictionaryEntryType[imadrNodes.Count];
                for (int i = 0; i < imadrNodes.Count; i++)
                {
                    // Entries are built the same way as email addresses, but with no
                    // version-dependent Name.
                    if (TryToGetNodeValue(ref value, "Key", imadrNodes[i]))
                    {
                        contact.ImAddresses[i] = new ExchangeWebServices.ImAddressDictionaryEntryType();
                        contact.ImAddresses[i].Value = TryToGetNodeValue("Value", imadrNodes[i]);
                        contact.ImAddresses[i].Key = GetEnumByName<ExchangeWebServices.ImAddressKeyType>(value);
                    }
                }
            }
            //------------
            contact.JobTitle = TryToGetNodeValue("JobTitle", m_node);
            //---
            contact.Manager = TryToGetNodeValue("Manager", m_node);
            //---
            contact.OfficeLocation= TryToGetNodeValue("OfficeLocation", m_node);


            //-----------
            var phonesNodes = m_node.SelectNodes("PhoneNumbers/DictionaryEntry");
            if (phonesNodes.Count != 0)
            {
                contact.PhoneNumbers = new ExchangeWebServices.PhoneNumberDictionaryEntryType[phonesNodes.Count];
                for (int i = 0; i < phonesNodes.Count; i++)
                {
                    // Phone keys are phone enum member names, converted the same way as the email
                    // keys.
                    if (TryToGetNodeValue(ref value, "Key", phonesNodes[i]))
                    {
                        contact.PhoneNumbers[i] = new ExchangeWebServices.PhoneNumberDictionaryEntryType();
                        contact.PhoneNumbers[i].Value = TryToGetNodeValue("Value", phonesNodes[i]);
                        contact.PhoneNumbers[i].Key = GetEnumByName<ExchangeWebServices.PhoneNumberKeyType>(value);
                    }
                }
            }
            //-------------
            var phadrNodes = m_node.SelectNodes("PhysicalAddresses/DictionaryEntry");
            if (phadrNodes.Count != 0)
            {
                contact.PhysicalAddresses = new ExchangeWebServices.PhysicalAddressDictionaryEntryType[phadrNodes.Count];

                for (int i = 0; i < phadrNodes.Count; i++)
                {
                    // A physical address has a Key plus five separate parts, not a single Value.
                    if (TryToGetNodeValue(ref value, "Key", phadrNodes[i]))
                    {
                        contact.PhysicalAddresses[i] = new ExchangeWebServices.PhysicalAddressDictionaryEntryType();
                        contact.PhysicalAddresses[i].Key = GetEnumByName<ExchangeWebServices.PhysicalAddressKeyType>(value);

                        contact.PhysicalAddresses[i].City = TryToGetNodeValue("City", phadrNodes[i]);
                        // The XML element is named "Country" but fills CountryOrRegion; GetXml
                        // writes it back under the same "Country" name.
                        contact.PhysicalAddresses[i].CountryOrRegion = TryToGetNodeValue("Country", phadrNodes[i]);
                        contact.PhysicalAddresses[i].PostalCode = TryToGetNodeValue("PostalCode", phadrNodes[i]);
                        contact.PhysicalAddresses[i].State = TryToGetNodeValue("State", phadrNodes[i]);
                        contact.PhysicalAddresses[i].Street = TryToGetNodeValue("Street", phadrNodes[i]);
                    }
                }
            }
            if (TryToGetNodeValue(ref value, "PostalAddressIndex", m_node))
            {
                // Like FileAsMapping, the text is an enum member name and needs its Specified flag
                // set.
                contact.PostalAddressIndex = GetEnumByName<ExchangeWebServices.PhysicalAddressIndexType>(value);
                contact.PostalAddressIndexSpecified = true;
            }
            //-------------
            contact.Profession = TryToGetNodeValue("Profession", m_node);
            //-------------
            contact.SpouseName = TryToGetNodeValue("SpouseName", m_node);

            if (TryToGetNodeValue(ref value, "WeddingAnniversary", m_node))
            {
                // Uses the same de-DE format as Birthday, with the same FormatException on
                // mismatched text.
                contact.WeddingAnniversary = DateTime.Parse(value, new CultureInfo("de-DE", false));
                contact.WeddingAnniversarySpecified = true;
            }

            //------------------
            // additional properties
            List<ExchangeWebServices.ExtendedPropertyType> extPropList = new List<ExchangeWebServices.ExtendedPropertyType>();
            // The title has no contact field here, so it is sent as a String extended property
            // with tag 14917. GetXml writes it under CompleteName/Title, which lets it round-trip.
            if (TryToGetNodeValue(ref value, "CompleteName/Title", m_node))
                {
                    extPropList.Add(CreateExtendedProperty(
                                    14917, 
                                    ExchangeWebServices.MapiPropertyTypeType.String, 
                                    value));
                } 

            // The sender is optional: with no From/EmailAddress element, or if GetEmailAddress
            // returns null, no sender properties are added.
            var fromNode = m_node.SelectSingleNode("From/EmailAddress");
            if (fromNode != null)
            {
                var from = GetEmailAddress(fromNode);
                if (from != null)
                {
                    // The address and display name become two separate String extended properties,
                    // tagged PidTagSenderEmailAddress and PidTagSenderName.
                    extPropList.Add(CreateExtendedProperty(
                                    (int)MapiProperties.PidTagSenderEmailAddress,
                                    ExchangeWebServices.MapiPropertyTypeType.String,
                                    from.EmailAddress));

                    extPropList.Add(CreateExtendedProperty(
                                    (int)MapiProperties.PidTagSenderName,
                                    ExchangeWebServices.MapiPropertyTypeType.String,
                                    from.Name));
                }
            }        
            

            // Called even when the list is empty, that is when neither a title nor a sender was
            // found.
            AddExtendedPropsToItem(ref item, extPropList);

            // Reaching this point returns OK.
            return ParserError.OK;
        }

        //----------------------
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            // Builds the element with m_XmlDoc and returns it unattached; the caller appends it,
            // and it can only go into that same document.
            var contactItem = item as ExchangeWebServices.ContactItemType;
            //---------------
            var contactNode = m_XmlDoc.CreateElement("Contact");
            //---------------
            if (contactItem.AssistantName != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("AssistantName")).InnerText = contactItem.AssistantName;

            // Dates are written in the de-DE format ("24.12.1980 00:00:00") that GetProperties reads back.
            if (contactItem.BirthdaySpecified)
                contactNode.AppendChild(m_XmlDoc.CreateElement("Birthday")).InnerText = contactItem.Birthday.ToString(new CultureInfo("de-DE", false));

            // Optional string fields are written only when non-null, and value-type fields only
            // when their Specified flag is set, so a read-back leaves absent fields unset.
            if (contactItem.BusinessHomePage != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("BusinessHomePage")).InnerText = contactItem.BusinessHomePage;
            //---
            if (contactItem.Children != null && contactItem.Children.Length != 0)
            {
                // Lists are written as a wrapper element holding one child per value, and only
                // when the array is non-empty; this is the Children/Child path GetProperties
                // selects.
                var childNode = contactNode.AppendChild(m_XmlDoc.CreateElement("Children"));
                foreach (var ch in contactItem.Children)
                    childNode.AppendChild(m_XmlDoc.CreateElement("Child")).InnerText = ch;
            }
            //-----
            if (contactItem.Companies != null && contactItem.Companies.Length != 0)
            {
                var companiesNode = contactNode.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (var com in contactItem.Companies)
                    companiesNode.AppendChild(m_XmlDoc.CreateElement("Company")).InnerText = com;
            }
            //--
            if (contactItem.CompanyName != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("CompanyName")).InnerText = contactItem.CompanyName;
            //---
            if (contactItem.CompleteName != null)
            {
                //----
                var complNode = contactNode.AppendChild(m_XmlDoc.CreateElement("CompleteName"));
                // All six name parts are written whenever CompleteName exists. GetProperties reads
                // the first five into GivenName, MiddleName, Surname, Nickname and Generation, and
                // Title into extended property 14917.
                complNode.AppendChild(m_XmlDoc.CreateElement("Firstname")).InnerText = contactItem.CompleteName.FirstName;
                complNode.AppendChild(m_XmlDoc.CreateElement("MiddleName")).InnerText = contactItem.CompleteName.MiddleName;
                complNode.AppendChild(m_XmlDoc.CreateElement("LastName")).InnerText = contactItem.CompleteName.LastName;
                complNode.AppendChild(m_XmlDoc.CreateElement("Nickname")).InnerText = contactItem.CompleteName.Nickname;
                complNode.AppendChild(m_XmlDoc.CreateElement("Suffix")).InnerText = contactItem.CompleteName.Suffix;
                complNode.AppendChild(m_XmlDoc.CreateElement("Title")).InnerText = contactItem.CompleteName.Title;
            }
            //---
            if (contactItem.Department != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("Department")).InnerText = contactItem.Department;
            //-------
            if (contactItem.EmailAddresses != null && contactItem.EmailAddresses.Length != 0)
            {
                var emailsNode = contactNode.AppendChild(m_XmlDoc.CreateElement("EmailAddresses"));

                foreach (var em in contactItem.EmailAddresses)
                {
                    var entryNode = emailsNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    // Keys are written as enum member names, the form GetEnumByName converts back.
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = em.Key.ToString();
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = em.Value;
                }
            }
            //---------
            if (contactItem.FileAs != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("FileAs")).InnerText = contactItem.FileAs;

            // The mapping enum is written by member name, the form GetProperties expects.
            if (contactItem.FileAsMappingSpecified)
                contactNode.AppendChild(m_XmlDoc.CreateElement("FileAsMapping")).InnerText = 
                                                             contactItem.FileAsMapping.ToString();
            //----
            if (contactItem.ImAddresses != null && contactItem.ImAddresses.Length != 0)
            {
                var imAddrNode = contactNode.AppendChild(m_XmlDoc.CreateElement("ImAddresses"));
                foreach (var im in contactItem.ImAddresses)
                {
                    var entryNode = imAddrNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = im.Key.ToString();
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = im.Value;
                }
            }
            //----
            if (contactItem.JobTitle != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("JobTitle")).InnerText = contactItem.JobTitle;
            
            if (contactItem.Manager != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("Manager")).InnerText = contactItem.Manager;
            
            if (contactItem.OfficeLocation != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("OfficeLocation")).InnerText = contactItem.OfficeLocation;
            
            //---
            if (contactItem.PhoneNumbers != null && contactItem.PhoneNumbers.Length != 0)
            {
                var phoneNode = contactNode.AppendChild(m_XmlDoc.CreateElement("PhoneNumbers"));
                foreach(var ph in contactItem.PhoneNumbers)
                {
                    var entryNode = phoneNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = ph.Key.ToString();
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Value")).InnerText = ph.Value;
                }
            }
            //---
            if (contactItem.PhysicalAddresses != null && contactItem.PhysicalAddresses.Length != 0)
            {
                var physNode = contactNode.AppendChild(m_XmlDoc.CreateElement("PhysicalAddresses"));
                foreach (var ph in contactItem.PhysicalAddresses)
                {
                    var entryNode = physNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));

                    // A physical address writes all five parts under the element names
                    // GetProperties selects.
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Key")).InnerText = ph.Key.ToString();
                    entryNode.AppendChild(m_XmlDoc.CreateElement("City")).InnerText = ph.City;
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Country")).InnerText = ph.CountryOrRegion;
                    entryNode.AppendChild(m_XmlDoc.CreateElement("PostalCode")).InnerText = ph.PostalCode;
                    entryNode.AppendChild(m_XmlDoc.CreateElement("State")).InnerText = ph.State;
                    entryNode.AppendChild(m_XmlDoc.CreateElement("Street")).InnerText = ph.Street;
                }
            }
            // Written only when its flag is set, by enum member name.
            if (contactItem.PostalAddressIndexSpecified)
                contactNode.AppendChild(m_XmlDoc.CreateElement("PostalAddressIndex")).InnerText = contactItem.PostalAddressIndex.ToString();
            //---
            if (contactItem.Profession != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("Profession")).InnerText = contactItem.Profession;
            //---
            if (contactItem.SpouseName != null)
                contactNode.AppendChild(m_XmlDoc.CreateElement("SpouseName")).InnerText = contactItem.SpouseName ;

            // Uses the same de-DE format as Birthday, so GetProperties can parse it back.
            if (contactItem.WeddingAnniversarySpecified)
                contactNode.AppendChild(m_XmlDoc.CreateElement("WeddingAnniversary")).InnerText =
                                                          contactItem.WeddingAnniversary.ToString(new CultureInfo("de-DE", false));

            // Returns the contact element unattached; the caller is responsible for placing it in
            // the document.
            return contactNode;
        }
    }
}
