/*
 * Maps an item kind to its XML parser and points the parser at the matching child element of an
 * item node.
 */
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    static class XmlParserFactory
    {
        /// <summary>
        /// The typed parser of the item kind, set on the kind's element (its tag) inside itemNode; null for a kind
        /// with no parser.
        /// </summary>
        public static XmlParser CreateXmlParser(ItemTypesEnum type, XmlNode itemNode, ExchangeVersion ver)
        {
            XmlParser parser;
            switch (type)
            {
                // Plain items and sharing items are read the same way as messages.
                case ItemTypesEnum.Item:
                case ItemTypesEnum.Message:
                case ItemTypesEnum.Sharing:
                    parser = new XmlMessageParser(null, ver);
                    break;
                case ItemTypesEnum.Contact:
                    parser = new XmlContactParser(null, ver);
                    break;
                case ItemTypesEnum.DistList:
                    parser = new XmlDistListParser(null, ver);
                    break;
                case ItemTypesEnum.Meeting:
                    parser = new XmlMeetingParser(null, ver);
                    break;
                case ItemTypesEnum.Post:
                    parser = new XmlPostParser(null, ver);
                    break;
                case ItemTypesEnum.Report:
                    parser = new XmlReportParser(null, ver);
                    break;
                case ItemTypesEnum.Note:
                    parser = new XmlStickyNoteParser(null, ver);
                    break;
                // Kinds with no case here get no parser, so callers must handle null.
                default:
                    return null;
            }
            // Each constructor sets m_parserTag, so the child is looked up by that name, for
            // example Message for the message parser. A missing child or a null itemNode leaves
            // the parser with a null node, which XmlMessageParser.GetProperties reports as NoNode.
            parser.SetNode(itemNode == null ? null : itemNode.SelectSingleNode(parser.m_parserTag));
            return parser;
        }
    }
}
