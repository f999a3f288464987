using System;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// The kinds of item the engine's item XML names in its ItemType element.
    /// </summary>
    enum ItemTypesEnum
    {
        Item,
        Message,
        Contact,
        DistList,
        Meeting,
        Post,
        Report,
        Note,
        Sharing
    }

    /// <summary>
    /// Root of the converters between the engine's item XML and EWS items. The document and the mailbox are shared
    /// by every parser of the thread: an item parser sets them, and the typed parsers and attachments it creates
    /// read and write through them.
    /// </summary>
    abstract class BaseXmlParser
    {
        [ThreadStatic]
        protected static XmlDocument m_XmlDoc;
        [ThreadStatic]
        protected static ESMailboxManager m_MailBox;

        /// <summary>
        /// The XML of a live item (the reverse direction).
        /// </summary>
        public abstract XmlNode GetXml(ItemType item);
    }
}
