/*
 * Converts between an XML description of a mailbox item and the web-service ItemType objects, in
 * both directions. The string constructor loads the XML, retrying once on a cleaned copy of the
 * text, and stores the first Item element, the mailbox manager and the server version. GetItem
 * then builds the item in a fixed order: a type-specific parser from XmlParserFactory makes the
 * typed item, GetItemTypeOfItem may swap it for a plain or message item, and common properties,
 * item class, extended properties and attachments are added to it. Numeric property tags are
 * filtered against verES and the mailbox's server version info. GetXml goes the other way, writing
 * an Item element with ItemType, CommonProps and the type-specific node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using injector.ExchangeWebServices;
using injector.eswrapper.LZFU;
using System.Web.Services;
using injector.eswrapper.xmlparser;

using System.Text.RegularExpressions;
using System.Diagnostics;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parses an Item element whose children are ItemType, ItemClassType, CommonProps and
    /// ExtendedProps, and writes the same layout back. The state it shares between calls is m_node,
    /// m_XmlDoc, verES, m_MailBox and m_itemType.
    /// </summary>
    class XmlItemParser : XmlParser
    {
        /// <summary>
        /// xmlData is either XML text or a path or URI for XmlDocument.Load. Every failure while
        /// loading or selecting the node, including the rethrow from LoadXmlDoc, surfaces as
        /// EswBadXMLException with the original exception inside.
        /// </summary>
        public XmlItemParser(string xmlData, ESMailboxManager esm = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            try
            {
                ESWUtils.DebugXML(ref xmlData);
                m_XmlDoc = new XmlDocument();
                // Tracks whether LoadXmlDoc has already used its single retry on normalized text.
                bool normalized = false;

                LoadXmlDoc(xmlData, ref normalized);

                SetNode(m_XmlDoc.SelectSingleNode("//Item"));

                m_parserType = ItemTypesEnum.Item;
                m_parserTag = "Item";
                m_MailBox = esm;

                verES = ver;
            }
            catch (Exception e)
            {
                // if can't loaded with xml - throw error
                throw new EswBadXMLException(e.Message, e);
            }
        }

        /// <summary>
        /// Loads the text once as given. On the first XmlException it cleans the text with
        /// NormalizeXmlString and calls itself with normalized set to true. A second XmlException
        /// resets the flag and is rethrown to the constructor. An empty string fails on xmlData[0]
        /// with an index error rather than an XmlException, so it skips the retry.
        /// </summary>
        void LoadXmlDoc(string xmlData, ref bool normalized)
        {
            try
            {
                // Only a '<' in the very first position selects LoadXml. Text with anything before
                // it, such as leading whitespace, is passed to Load as a path or URI.
                if (xmlData[0] == '<')
                {
                    m_XmlDoc.LoadXml(xmlData);
                }
                else
                {
                    m_XmlDoc.Load(xmlData);
                }
            }
            catch (XmlException)
            {
                if (normalized)
                {
                    normalized = false;
                    throw;
                }

                xmlData = NormalizeXmlString(xmlData);
                normalized = true;

                LoadXmlDoc(xmlData, ref normalized);
            }
        }

        /// <summary>
        /// Runs three passes on the text, in order: it removes characters that XML forbids, closes
        /// short hex character references, and escapes a '&lt;' that has no matching end tag. Null
        /// or empty input returns an empty string.
        /// </summary>
        public String NormalizeXmlString(String text)
        {
            if (String.IsNullOrEmpty(text))
                return "";

            // See http://www.w3.org/TR/REC-xml/#charsets
            Regex invalidXMLCodeUnits = new Regex(
                @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]"           // low surrogate not preceded by high surrogate
                + @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])"         // high surrogate not followed by low surrogate
                + @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]" // range of prohibited code units
                , RegexOptions.Compiled);
            String res = invalidXMLCodeUnits.Replace(text, "");

            // Adds the missing ';' to a two-digit hex character reference. For example, "&#x41A"
            // becomes "&#x41;A". A reference that is already terminated (also one of more digits,
            // such as "&#x41A;"), or that sits at the very end of the text, is not matched.
            var badSymbols = new Regex("&#x([A-Za-z0-9][A-Za-z0-9])(?=[^;])(?![A-Za-z0-9]*;)");
            res = badSymbols.Replace(res, m => "&#x" + m.Groups[1].Value + ";");

            // Finds each '<' that starts a word and has a "&gt;" somewhere after it on the same
            // line, which usually means a half-escaped tag. The matches are taken from the last to
            // the first, so a replacement never moves the offsets of the ones still to come.
            var badPairs = new Regex("(<)(?=(\\w+).*(&gt;))");
            foreach (Match m in badPairs.Matches(res).Cast<Match>().Reverse())
            {
                // The word right after the '<'. For "<b>", this is "b".
                var tag = m.Groups[2].Value;
                // If no matching "</tag>" follows (case-insensitive), that '<' is treated as text
                // and replaced with "&lt;". Only the first match at or after its index is
                // rewritten.
                if (res.IndexOf("</" + tag + ">", m.Groups[2].Index, StringComparison.OrdinalIgnoreCase) == -1) //does not exists
                {
                    // Replaces one match (count 1), starting the search at this '<', so only this
                    // '<' changes. For example, "<b>x &gt;" has no "</b>" and becomes "&lt;b>x
                    // &gt;".
                    res = badPairs.Replace(res, "&lt;", m.Groups[1].Length, m.Groups[1].Index);
                }
            }
            return res;
        }

        /// <summary>
        /// Wraps a node that already exists, such as a child Item inside an attachment. In this
        /// class, only the string constructor assigns m_MailBox and m_XmlDoc, so paths that read
        /// server version info need a manager from elsewhere.
        /// </summary>
        public XmlItemParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);

            m_parserType = ItemTypesEnum.Item;
            m_parserTag = "Item";

            verES = ver;
        }

        /// <summary>
        /// Reads the text of the named child element of the current Item node. The next two getters
        /// do the same for their own child elements.
        /// </summary>
        public string GetMailboxGUID()
        {
            return TryToGetNodeValue("MailboxGUID", m_node);
        }

        public string GetDBVersion()
        {
            return TryToGetNodeValue("DBVersion", m_node);
        }

        public string GetItemPath()
        {
            return TryToGetNodeValue("ItemPath", m_node);
        }

        /// <summary>
        /// True only when the MailboxGUID text is exactly "PublicFolder". The comparison is ordinal
        /// and case-sensitive.
        /// </summary>
        public Boolean IsPublicFolderDestination()
        {
            if (TryToGetNodeValue("MailboxGUID", m_node) == "PublicFolder")
                return true;
            return false;
        }

        /// <summary>
        /// Runs four independent checks on the class string, in order, and a later check can
        /// replace the item that an earlier one produced. Matching uses substrings, so
        /// "IPM.Schedule.Meeting.Request" hits both the "IPM.Schedule" and the "Request" tests. For
        /// example, "IPM.DistList" on ES2007SP1 with build 300 becomes a plain ItemType. The
        /// server-8 check then leaves it alone, because minor version 1 with build 300 is below
        /// 311.
        /// </summary>
        private void GetItemTypeOfItem(ref ItemType item, string strItemClass)
        {
            if (String.IsNullOrEmpty(strItemClass))
                return;

            // For these classes and server versions, the typed item is replaced with a plain
            // ItemType that carries the class (and a message's or post's extended properties and
            // sender). The older server builds are told apart by
            // their major build and minor version numbers.
            if (

                strItemClass.Contains("IPM.Document")
                ||
                strItemClass.Contains("IPM.Activity")
                ||
                strItemClass.Contains("IPM.StickyNote")
                ||
                (strItemClass.Contains("IPM.Schedule") &&
                    (verES < ExchangeVersion.ES2007SP3
                    && m_MailBox.GetServerVersionInfo().MajorBuildNumber != 436
                    && m_MailBox.GetServerVersionInfo().MinorVersion == 1))
                ||
                (strItemClass.Contains("IPM.Sharing") && verES < (ExchangeVersion.ES2007SP3))
                ||
                (strItemClass.Contains("IPM.InkNotes") && verES < (ExchangeVersion.ES2007SP3))
                ||
                (strItemClass.Contains("IPM.InfoPath") && verES < (ExchangeVersion.ES2007SP3))
                ||
                (strItemClass.Contains("IPM.DistList") && verES == (ExchangeVersion.ES2007SP1)
                    && m_MailBox.GetServerVersionInfo().MajorBuildNumber < 311)
                ||
                (strItemClass.ToLower().Contains("report") && verES < (ExchangeVersion.ES2007SP3))
                ||
                (strItemClass.Contains("Request") && verES < (ExchangeVersion.ES2007SP3)
                    && m_MailBox.GetServerVersionInfo().MajorBuildNumber != 436
                    && m_MailBox.GetServerVersionInfo().MinorVersion == 1))
            {
                // The typed item is kept aside first, so its properties can be copied onto the
                // plain item that replaces it.
                MessageType msg = item as MessageType;
                // The replacement keeps only the class and, when the original was a MessageType,
                // its extended properties and sender. All other typed fields of the original item
                // are dropped.
                item = new ItemType();
                item.ItemClass = strItemClass;
                if (msg != null)
                {
                    GetExtProperties(ref item, msg);
                }
            }

            // For server major version 8, a distribution list becomes a fresh MessageType that
            // carries only its class. This happens when the minor version is above 1, or when it
            // is 1 and the build is at least 311. For example, 8.1 build 311 is switched and 8.1
            // build 240 is not. It overrides any result of the first check.
            if (strItemClass.Contains("IPM.DistList") && m_MailBox.GetServerVersionInfo().MajorVersion == 8)
            {
                if (m_MailBox.GetServerVersionInfo().MinorVersion > 1
                    || (m_MailBox.GetServerVersionInfo().MinorVersion == 1
                        && m_MailBox.GetServerVersionInfo().MajorBuildNumber >= 311))
                {
                    item = new MessageType();
                    item.ItemClass = strItemClass;
                }

            }
            // Only on ES2007 is a post replaced by a plain item. Its extended properties, sender
            // name and address are carried over.
            if (strItemClass.Contains("IPM.Post") && verES == ExchangeVersion.ES2007)
            {
                PostItemType post = item as PostItemType;
                item = new ItemType();
                item.ItemClass = strItemClass;
                if (post != null)
                {
                    GetExtProperties(ref item, post);
                }


            }

            // Meeting responses up to ES2010 get two named SystemTime properties in the given
            // property set. One is set to the current time and the other to one hour later.
            if (strItemClass.Contains("Meeting.Resp") 
                &&  verES <= ExchangeVersion.ES2010)
            {
                List<ExtendedPropertyType> listExtProps = new List<ExtendedPropertyType>();

                listExtProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33293, MapiPropertyTypeType.SystemTime, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
                listExtProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 33294, MapiPropertyTypeType.SystemTime, DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
               

                AddExtendedPropsToItem(ref item, listExtProps);
            }
        }

        /// <summary>
        /// The order of steps matters. m_itemType must be set before GetExtProperties, because
        /// CheckPropertyForCurrentExchangeVersion and IsRequiredProperty read it. GetItemTypeOfItem
        /// can create a new object, so it must run before GetProperties and GetExtProperties, or
        /// their values would be lost with the replaced item.
        /// </summary>
        public override ItemType GetItem()
        {
            ItemType item = null;

            m_itemType = GetItemType(m_node.SelectSingleNode("ItemType"));
            XmlParser parser = XmlParserFactory.CreateXmlParser(m_itemType, m_node, verES);

            if (parser == null)
            {
                // The factory returned no parser for the ItemType value, so no item can be built.
                throw new EswException("Can`t create xml parser for item");
            }

            item = parser.GetItem();

            string itemClass = TryToGetNodeValue("ItemClassType", m_node);
            GetItemTypeOfItem(ref item, itemClass);

            GetProperties(ref item);

            // An Item nested directly in an Attachment element is an embedded item, which changes
            // the class rules in IsNeedToChangeItemClass.
            bool isAttach = m_node.ParentNode != null && m_node.ParentNode.Name == "Attachment";
            // Decides whether the raw ItemClassType text overwrites the class chosen by the type
            // parser or by GetItemTypeOfItem.
            if (IsNeedToChangeItemClass(itemClass, isAttach))
            {
                item.ItemClass = itemClass;
            }

            // Runs after the class is final, because AddGlobalObjectIdForMeetingResponse decides
            // on item.ItemClass.
            GetExtProperties(ref item);
            // Becomes null when there are no attachments, not an empty array.
            item.Attachments = GetAttachments();

		
            return item;
        }

        /// <summary>
        /// Builds one AttachmentType for each CommonProps/Attachments/Attachment node through
        /// GetAttachment, and skips nodes that parse to null. It returns null both when there are
        /// no nodes and when every node fails to parse.
        /// </summary>
        public AttachmentType[] GetAttachments()
        {
            // BEGIN CUSTOM CODE: Creates a collection of attachment objects that will be added to the message before it is saved.

            XmlNodeList attachmentNodes = m_node.SelectNodes("CommonProps/Attachments/Attachment");

            if(attachmentNodes.Count == 0)
            {
                return null;
            }
            List<AttachmentType> list = new List<AttachmentType>();

            for(int i = 0; i <attachmentNodes.Count; i++)
            {
                AttachmentType att = GetAttachment(attachmentNodes[i]);
                if(att != null)
                {
                    list.Add(att);
                }
            }
            if(list.Count == 0)
            {
                return null;
            }
            return list.ToArray();
            // END CUSTOM CODE
        }
        /// <summary>
        /// Copies CommonProps children into typed fields. Some children become numeric-tag extended
        /// properties, which are gathered in one list and added in a single call at the end. It
        /// returns NoNode, leaving the item untouched, when the Item node or CommonProps is
        /// missing.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            // here we run through the main props
            List<ExtendedPropertyType> listExtProps = new List<ExtendedPropertyType>();
            if (m_node == null)
                return ParserError.NoNode;
            XmlNode node = m_node.SelectSingleNode("CommonProps");
            if (node == null)
                return ParserError.NoNode;

            // start from the properties which are in the Item instance
            string value = "";

            XmlNode bodyNode = node.SelectSingleNode("Body");
            if (bodyNode != null)
            {
                var htmlBody = bodyNode.SelectSingleNode("HtmlBody");
                var textBody = bodyNode.SelectSingleNode("PlainBody");

                var body = new BodyType();
                // A non-empty HtmlBody wins over PlainBody. When both are empty, Body is set to
                // null, which clears any body the type parser had set.
                if (htmlBody != null && htmlBody.InnerText.Length > 0)
                {
                    string htmlBodyValue = htmlBody.InnerText;

                    // For ES2010SP2 and earlier, the literal text "&#8203;" is removed from the
                    // HTML markup. This is the character reference as written in the HTML, not the
                    // decoded character.
                    if (verES <= ExchangeVersion.ES2010SP2)
                    {
                        RemoveEmptySymbolsFromHtml(ref htmlBodyValue);
                    }
                    
                    body.Value = htmlBodyValue;
                    body.BodyType1 = BodyTypeType.HTML;
                }
                else if (textBody != null && textBody.InnerText.Length > 0)
                {
                    body.Value = textBody.InnerText;
                    body.BodyType1 = BodyTypeType.Text;
                }
                else
                {
                    body = null;
                }
                item.Body = body;
            }

            XmlNodeList categoryNodes = node.SelectNodes("Categories/Category");
            if (categoryNodes != null && categoryNodes.Count > 0)
            {
                string[] categories = new string[categoryNodes.Count];
                for (int i = 0; i < categoryNodes.Count; i++)
                {
                    categories[i] = categoryNodes[i].InnerText;
                }
                item.Categories = categories;
            }

            // value is reused for every lookup below, so each branch must read it only when its
            // own TryToGetNodeValue returned true.
            if (TryToGetNodeValue(ref value, "Culture", node))
            {
                item.Culture = value;
            }
            if (TryToGetNodeValue(ref value, "Importance", node))
            {
                item.Importance = GetEnumByName<ImportanceChoicesType>(value);
                item.ImportanceSpecified = true;
            }
            if (TryToGetNodeValue(ref value, "ReminderIsSet", node))
            {
                // Only the exact text "1" means true. Any other text, such as "true", sets false.
                item.ReminderIsSet = (value == "1" ? true : false);
                item.ReminderIsSetSpecified = true;
            }
            // The element name is spelled "ReminderMinutesBeforStart", and GetCommonXml writes the
            // same name. Any rename must change both places together.
            if (TryToGetNodeValue(ref value, "ReminderMinutesBeforStart", node))
            {
                item.ReminderMinutesBeforeStart = value;
            }
            XmlNode reminderNode = node.SelectSingleNode("ReminderDueBy");
            if (reminderNode != null)
            {
                // Parsed with de-DE rules (day first, dotted), which is the format GetCommonXml
                // writes. Text that does not parse throws out of GetItem.
                item.ReminderDueBy = DateTime.Parse(reminderNode.InnerText, new System.Globalization.CultureInfo("de-DE", false));
                item.ReminderDueBySpecified = true;
            }
            else
            {
                // A missing ReminderDueBy explicitly marks the field as not specified, even if the
                // type parser had set it.
                item.ReminderDueBySpecified = false;
            }
            if (TryToGetNodeValue(ref value, "Sensitivity", node))
            {
                item.Sensitivity = GetEnumByName<SensitivityChoicesType>(value);
                item.SensitivitySpecified = true;
            }
            if (TryToGetNodeValue(ref value, "Subject", node))
            {
                item.Subject = value;
			}
            // now the extended properties

            if (TryToGetNodeValue(ref value, "Body/RtfBody", node) && value.Length > 0)
            {
                // A non-empty RtfBody adds Boolean tag 3615 and the compressed RTF under tag 4105.
                // The base64 text is decoded, LZFu-compressed and encoded again; GetCommonXml
                // reads tag 4105 back and decompresses it.
                listExtProps.Add(CreateExtendedProperty(3615, MapiPropertyTypeType.Boolean, "true"));
                // Base64 text that is not valid throws a FormatException out of GetItem.
                byte[] rtfBody = LZFu.encode(System.Convert.FromBase64String(value));
                listExtProps.Add(CreateExtendedProperty(4105, MapiPropertyTypeType.Binary,
                    System.Convert.ToBase64String(rtfBody)));

            }


            // Each date is read with de-DE rules and stored under its numeric tag as
            // "yyyy-MM-ddTHH:mm:ssZ" text with the invariant culture. The same conversion is used
            // for every date tag below.
            if (TryToGetNodeValue(ref value, "DateTimeCreated", node))
            {
                listExtProps.Add(CreateExtendedProperty(12295, MapiPropertyTypeType.SystemTime, 
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }

            if (TryToGetNodeValue(ref value, "DateTimeSent", node))
            {
                listExtProps.Add(CreateExtendedProperty(57, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }

            if (TryToGetNodeValue(ref value, "DateTimeReceived", node))
            {
                listExtProps.Add(CreateExtendedProperty(3590, MapiPropertyTypeType.SystemTime, 
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }

            // Tags 16, 50, 72, 78 and 85 are read back by GetCommonXml and written out unchanged,
            // so they leave in this ISO-like form rather than in de-DE.
            if (TryToGetNodeValue(ref value, "DateTimeDelivery", node))
            {
                listExtProps.Add(CreateExtendedProperty(16, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (TryToGetNodeValue(ref value, "DateTimeReport", node))
            {
                listExtProps.Add(CreateExtendedProperty(50, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (TryToGetNodeValue(ref value, "DateTimeProviderSubmit", node))
            {
                listExtProps.Add(CreateExtendedProperty(72, MapiPropertyTypeType.SystemTime, 
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (TryToGetNodeValue(ref value, "DateTimeOriginalSubmit", node))
            {
                listExtProps.Add(CreateExtendedProperty(78, MapiPropertyTypeType.SystemTime, 
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (TryToGetNodeValue(ref value, "DateTimeOriginalDelivery", node))
            {
                listExtProps.Add(CreateExtendedProperty(85, MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(value, new System.Globalization.CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (TryToGetNodeValue(ref value, "IconIdx", node))
            {
                // IconIdx is stored as an Integer under tag 4224. Its text is passed on without
                // parsing here.
                listExtProps.Add(CreateExtendedProperty(4224, MapiPropertyTypeType.Integer,
                    value));
            }
            AddExtendedPropsToItem(ref item, listExtProps);

            return ParserError.OK;
        }

        private void RemoveEmptySymbolsFromHtml(ref string html)
        {
            html = html.Replace("&#8203;", string.Empty);
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte and returns the bytes as base64. For
        /// example, "0A1B" gives bytes 0x0A and 0x1B, and so "Chs=". With an odd length, the last
        /// digit is ignored. A non-hex pair throws a FormatException.
        /// </summary>
        private static string GetObjectIdStringFromUid(string id)
        {
            byte[] arr = new byte[id.Length / 2];

            for (int i = 0; i < id.Length / 2; i++)
            {
                byte digit = byte.Parse(id.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.AllowHexSpecifier);
                arr[i] = digit;
            }
            return System.Convert.ToBase64String(arr);
        }

        /// <summary>
        /// Converts each ExtendedProps/ExtendedProp node that has Value, Tag and Type children into
        /// an extended property, then adds a meeting object id when it applies. With no
        /// ExtendedProp nodes it returns NoNode early, so that meeting id is not added either.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item)
        {
            XmlNodeList propertyNodes = m_node.SelectNodes("ExtendedProps/ExtendedProp");
            if (propertyNodes.Count == 0)
                return ParserError.NoNode;
            List<ExtendedPropertyType> listExtProps = new List<ExtendedPropertyType>();
            
            foreach(XmlNode xmlProp in propertyNodes)
            {
                string value = "";
                string tag = "";
                string type = "";
                if (TryToGetNodeValue(ref value, "Value", xmlProp) && 
                            TryToGetNodeValue(ref tag, "Tag", xmlProp) &&
                            TryToGetNodeValue(ref type, "Type", xmlProp))
                {
                    // && binds tighter than ||. A property passes either when both value and tag
                    // are non-empty, or when IsRequiredProperty allows its tag even with an empty
                    // value.
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(tag) ||
                        IsRequiredProperty(tag))
                    {
                        MapiPropertyTypeType enumType = GetEnumByName<MapiPropertyTypeType>(type);
                        uint intTag;
                        try
                        {
                            // The tag is read as hex. A tag that is not hex falls to the catch and
                            // becomes a named string property under its GUID, skipping the version
                            // filter and value mapping below. Without a GUID it is silently
                            // skipped.
                            intTag = (uint)Convert.ToInt32(tag, 16);
                        }
                        catch (Exception)
                        {
                            // incorrect tag - not a number
                            string guid = "";
                            if (TryToGetNodeValue(ref guid, "GUID", xmlProp))
                            {
                                listExtProps.Add(CreateExtendedProperty(guid, tag, enumType, value));
                            }
                            continue;
                        }
                        // A full 32-bit tag keeps only its upper 16 bits. For example, "0037001F"
                        // is 0x0037001F, which is above 65535, and gives id 0x37 = 55. A short tag
                        // such as "8082" stays 0x8082 = 32898.
                        int propertyId = (int)((intTag > 65535) ? (intTag >> 16) : intTag);
                        if (!CheckPropertyForCurrentExchangeVersion(propertyId))
                        {
                            continue;
                        }
                        NeedToChangeTagValue(propertyId, ref value);
                        // Ids below 0x8000 are tagged properties. Ids at or above it, such as
                        // 32898, are named properties and need a GUID child.
                        if (propertyId < 32768)
                        {
                            listExtProps.Add(
                                CreateExtendedProperty(propertyId, enumType, value)
                                );
                        }
                        else
                        {
                            string guid = "";
                            if (TryToGetNodeValue(ref guid, "GUID", xmlProp))
                            {
                                listExtProps.Add(
                                    CreateExtendedProperty(guid, propertyId, enumType, value)
                                    );
                            }
                            else
                            {
                                // The property is dropped and only a trace warning is written.
                                Trace.WriteLine("[WARNING] Bad xml: no GUID for prop ");
                            }
                        } 
                    }
                    else
                    {
                        Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
                    }
                }
                else
                {
                    Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
                }
            }
             

            AddGlobalObjectIdForMeetingResponse(ref item, ref listExtProps);

            AddExtendedPropsToItem(ref item, listExtProps);

            return ParserError.OK;
        }

        /// <summary>
        /// Copies the message's extended properties onto item, and adds the sender name and address
        /// as tagged string properties when From is set. Finally it copies the message's ItemClass
        /// over the item's class.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item, MessageType email)
        {
            // add fileds for email type
            // here we run through the main props
            List<ExtendedPropertyType> listExtProps = new List<ExtendedPropertyType>();

            // Copies the existing extended properties before the sender properties are added.
            AddExtendedPropsToItem(ref item, email.ExtendedProperty);

            if (email.From != null)
            {
                listExtProps.Add(
                    CreateExtendedProperty((int)MapiProperties.PidTagSenderName, MapiPropertyTypeType.String, email.From.Item.Name)
                    );
                listExtProps.Add(
                    CreateExtendedProperty((int)MapiProperties.PidTagSenderEmailAddress, MapiPropertyTypeType.String, email.From.Item.EmailAddress)
                    );
            }

            AddExtendedPropsToItem(ref item, listExtProps);
            item.ItemClass = email.ItemClass;
            return ParserError.OK;
        }

        /// <summary>
        /// Same as the message overload, but it adds the sender name a second time under tag 66 and
        /// leaves ItemClass as the caller set it.
        /// </summary>
        public ParserError GetExtProperties(ref ItemType item, PostItemType post)
        {
            // add fileds for post type
            // here we run through the main props
            List<ExtendedPropertyType> listExtProps = new List<ExtendedPropertyType>();

            AddExtendedPropsToItem(ref item, post.ExtendedProperty);

            if (post.From != null)
            {
                listExtProps.Add(
                    CreateExtendedProperty((int)MapiProperties.PidTagSenderName, MapiPropertyTypeType.String, post.From.Item.Name)
                    );
                listExtProps.Add(
                    CreateExtendedProperty((int)MapiProperties.PidTagSenderEmailAddress, MapiPropertyTypeType.String, post.From.Item.EmailAddress)
                    );

                listExtProps.Add(
                    CreateExtendedProperty(66, MapiPropertyTypeType.String, post.From.Item.Name)  
                    );
            }

            AddExtendedPropsToItem(ref item, listExtProps);
            return ParserError.OK;
        }

        /// <summary>
        /// For any class containing "Schedule.Meeting", it appends a binary named property with id
        /// 3 in the given property set. The value is a fixed hex prefix followed by the 32
        /// uppercase hex digits of a new GUID, converted to bytes and then to base64. Each call
        /// produces a different value.
        /// </summary>
        private void AddGlobalObjectIdForMeetingResponse(ref ItemType item, ref List<ExtendedPropertyType> listExtProps)
        {
            if (item.ItemClass.Contains("Schedule.Meeting"))
            {
                string prefix = "040000008200E00074C5B7101A82E008000000000000000000000000000000000000000010000000";
                Guid uid = Guid.NewGuid();
                // Guid.ToString gives 36 characters, and removing the four dashes leaves 32 hex
                // digits, which is 16 bytes.
                string value = GetObjectIdStringFromUid(prefix + uid.ToString().ToUpper().Replace("-", ""));

                listExtProps.Add(
                    CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 3, MapiPropertyTypeType.Binary, value)
                    );
            }

        }

        #region Convert to xml
        //Convert to xml
        public override XmlNode GetXml(ItemType item)
        {
            // Builds an Item element with an ItemType child, then CommonProps, then the
            // type-specific node. The type parser is always created with ES2007. If the factory
            // returns null, only the common part is written.
            XmlNode itemNode = m_XmlDoc.CreateElement("Item");
            XmlNode typeNode = itemNode.AppendChild(m_XmlDoc.CreateElement("ItemType")); 
            typeNode.InnerText = GetTypeOfItem(item);

            XmlParser itemParser = XmlParserFactory.CreateXmlParser(GetItemType(typeNode), itemNode, ExchangeVersion.ES2007);
            
            itemNode.AppendChild(GetCommonXml(item));
            if (itemParser != null)
            {   
                itemNode.AppendChild(itemParser.GetXml(item));
            }

            return itemNode;
        }

        private XmlNode GetCommonXml(ItemType item)
        {
            XmlNode nodeCommon = m_XmlDoc.CreateElement("CommonProps");

            // The attachment parser gets no node and reads the attachments from the whole item.
            if (null != item.Attachments && item.Attachments.Length > 0)
            {
                XmlAttachmentParser attParser = new XmlAttachmentParser(null, ExchangeVersion.ES2016);
                nodeCommon.AppendChild(attParser.GetXml(item));
            }

            if (item.Body != null)
            {
                XmlNode bodyNode = nodeCommon.AppendChild(m_XmlDoc.CreateElement("Body"));
                XmlNode node = null;
                // Any body type other than Text is written as HtmlBody.
                if (item.Body.BodyType1 == BodyTypeType.Text)
                {
                    node = bodyNode.AppendChild(m_XmlDoc.CreateElement("PlainBody"));
                }
                else
                {
                    node = bodyNode.AppendChild(m_XmlDoc.CreateElement("HtmlBody"));
                }
                node.InnerText = item.Body.Value;
                // Tag 4105 holds the LZFu-compressed RTF that GetProperties writes. It is
                // decompressed and emitted as base64 in CDATA, with the trailing NUL bytes of the
                // RTF left out.
                ExtendedPropertyType rtfProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 4105);
                if (rtfProperty != null)
                {
                    XmlNode bodyRtfNode = bodyNode.AppendChild(m_XmlDoc.CreateElement("RtfBody"));
                    byte[] rtf = LZFu.decode(System.Convert.FromBase64String((string)rtfProperty.Item));
                    // FindLastIndex returns the position of the last non-zero byte. For example,
                    // bytes 7B 7D 00 00 give index 1 and a length of 2. When every byte is zero it
                    // returns -1, giving length 0 and an empty string.
                    string strRtfBody = Convert.ToBase64String(rtf, 0, Array.FindLastIndex(rtf, b => b != 0) + 1);
                    XmlCDataSection rtfBodyCD = m_XmlDoc.CreateCDataSection(strRtfBody);
                    bodyRtfNode.AppendChild(rtfBodyCD);
                }
            }

            if (null != item.Categories && item.Categories.Length > 0)
            {
                XmlNode categoriesNode = nodeCommon.AppendChild(m_XmlDoc.CreateElement("Categories"));
                foreach (string category in item.Categories)
                {
                    categoriesNode.AppendChild(m_XmlDoc.CreateElement("Category")).InnerText = category;
                }
            }

            if (item.Culture != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("Culture")).InnerText = item.Culture;
            }

            // The three dates are written in the de-DE format that GetProperties reads back.
            // They are always written, even when they are not specified.
            nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeCreated")).InnerText = item.DateTimeCreated.ToString(new System.Globalization.CultureInfo("de-DE", false));

            nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeReceived")).InnerText = item.DateTimeReceived.ToString(new System.Globalization.CultureInfo("de-DE", false));

            nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeSent")).InnerText = item.DateTimeSent.ToString(new System.Globalization.CultureInfo("de-DE", false));

            if (item.ImportanceSpecified)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("Importance")).InnerText = item.Importance.ToString();
            }

            if (item.IsDraftSpecified)
            {
                // Booleans are written as 1 or 0, which matches the "1" test that GetProperties
                // uses for ReminderIsSet.
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("IsDraft")).InnerText = Convert.ToInt32(item.IsDraft).ToString();
            }

            if (item.ReminderIsSetSpecified)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("ReminderIsSet")).InnerText = Convert.ToInt32(item.ReminderIsSet).ToString();
                // The minutes are written only together with ReminderIsSet, so they are dropped
                // when ReminderIsSetSpecified is false.
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("ReminderMinutesBeforStart")).InnerText = item.ReminderMinutesBeforeStart;
            }

            if (item.ReminderDueBySpecified)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("ReminderDueBy")).InnerText = item.ReminderDueBy.ToString(new System.Globalization.CultureInfo("de-DE", false));
            }

            if (item.SensitivitySpecified)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("Sensitivity")).InnerText = item.Sensitivity.ToString();
            }

            if (item.Subject != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("Subject")).InnerText = item.Subject;
            }


            // Only these tagged dates come from extended properties. Their stored strings are
            // copied as they are, with no culture conversion.
            ExtendedPropertyType dateProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 16);       //DelieveryTime
            if (dateProperty != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeDelivery")).InnerText = (String)dateProperty.Item;
            }
            dateProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 50);         //DateTimeReport
            if (dateProperty != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeReport")).InnerText = (String)dateProperty.Item;
            }
            dateProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 72);         //DT provider submit
            if (dateProperty != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeProviderSubmit")).InnerText = (String)dateProperty.Item;
            }
            // 0x004e is 78 and 0x0055 is 85, the same tags that GetProperties writes for the
            // original submit and delivery dates.
            dateProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x004e);         //dt original submit 
            if (dateProperty != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalSubmit")).InnerText = (String)dateProperty.Item;
            }
            dateProperty = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x0055);         //dt original delivery
            if (dateProperty != null)
            {
                nodeCommon.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalDelivery")).InnerText = (String)dateProperty.Item;
            }

            return nodeCommon;
        }
        #endregion Convert to xml


        /// <summary>
        /// Set by GetItem from the ItemType child. Before that call it holds the enum's default
        /// value, which the tag filters would then test against.
        /// </summary>
        private ItemTypesEnum m_itemType { get; set; }


        /// <summary>
        /// Creates a new attachment parser for each node, with this parser's server version.
        /// </summary>
        public AttachmentType GetAttachment(XmlNode node)
        {
            XmlAttachmentParser attParser = new XmlAttachmentParser(node, verES);
            return attParser.GetAttachment();
        }

        /// <summary>
        /// Returns false for a property id that must be left out for the current version or item
        /// type. From ES2013 on, the mailbox's server version info is read for every tag, before
        /// the tag itself is compared. For example, 33304 on ES2013 is kept at build 1178, dropped
        /// at build 1179, and dropped on ES2016 at any build. 16350 is dropped on ES2013 and later,
        /// and on posts at any version.
        /// </summary>
        bool CheckPropertyForCurrentExchangeVersion(int tag)
        {
            // Tag 26 is kept only on ES2007.
            if (verES != ExchangeVersion.ES2007 
                && tag == 26)  //checked
            {
                return false;
            }
            // for 2007 and earlier
            if (verES < ExchangeVersion.ES2010 && tag == 3102) //checked
            {
                return false;
            }

            // tnef sender is not working for previous versions
            if (verES < ExchangeVersion.ES2013 && tag == 65)   //checked
            {
                return false;
            }

            // vcard part
            if (verES >= ExchangeVersion.ES2013)
            {
                if (m_MailBox.GetServerVersionInfo().MajorBuildNumber > 1178
                    && tag == 33304) //checked
                {
                    return false;
                }
                if (tag == 16350)
                {
                    return false;
                }

            }

            if (verES >= ExchangeVersion.ES2016)
            {
                if (tag == 33304) //checked
                {
                    return false;
                }
                if (m_itemType == ItemTypesEnum.Sharing
                    && tag == 23817)  //checked
                {
                    return false;
                }
            }

            if (m_itemType == ItemTypesEnum.Post
                && tag == 16350)
            {
                return false;
            }



            return true;
        }

        /// <summary>
        /// Decides whether GetItem overwrites the class with the ItemClassType text. Any class is
        /// overwritten when it is not an attachment and contains neither "Schedule" nor "DistList".
        /// For example, "IPM.Schedule.Meeting.Request" inside an attachment reaches the last check
        /// and returns true. "IPM.Schedule.Meeting.Resp.Pos" on ES2010, not in an attachment,
        /// returns false.
        /// </summary>
        bool IsNeedToChangeItemClass(string itemClass, bool isAttach)
        {
            // is used only for some item classess
            if (string.IsNullOrEmpty(itemClass))
            {
                return false;
            }

            if (!itemClass.Contains("Schedule")
                && !itemClass.Contains("DistList")
                && !isAttach)
            {
                return true;
            }

            // The test is case-sensitive, so only an upper-case "REPORT" matches.
            if (itemClass.Contains("REPORT"))
            {
                return true;
            }

            if (itemClass.Contains("Meeting.Resp")
                && verES < ExchangeVersion.ES2010)
            {
                return true;
            }
            if (itemClass.Contains("Schedule.Meeting")
                && verES > ExchangeVersion.ES2010SP2)
            {
                return true;
            }
            if (itemClass.Contains("Meeting.Request")
              & isAttach)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// For id 33304 on matching product names or ES2016, a numeric value is replaced by a
        /// response name. For example, "3" becomes "Accept", and numbers of 6 or more stay
        /// unchanged. Text that is not a number makes int.Parse throw.
        /// </summary>
        void NeedToChangeTagValue(int tag, ref string value)
        {
            if (tag == 33304)
            {
                string productName = GetMailboxManager().GetExchangeProductName();

                if (productName.Contains("CU7") || productName.Contains("CU8") || productName.Contains("CU9") || productName.Contains("CU10")
                    || productName.Contains("CU11") || productName.Contains("CU12") || verES == ExchangeVersion.ES2016)
                {
                    string[] responseNames = new string[]
                    { "Unknown", "Organizer", "Tentative", "Accept", "Decline", "NoResponseReceived" };

                    int index = int.Parse(value);
                    if (index < responseNames.Length)
                    {
                        value = responseNames[index];
                    }
                    
                }

            }
        }

        /// <summary>
        /// For contacts, the exact tag strings "8082" and "8083" are accepted even when their value
        /// is empty. No other case passes.
        /// </summary>
        bool IsRequiredProperty(string tag)
        {
            if (m_itemType == ItemTypesEnum.Contact)
            {
                if (tag == "8082" || tag == "8083")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
