using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using injector.ExchangeWebServices;

namespace injector.eswrapper
{
    static class ESWUtils
    {
        /// <summary>
        /// Removes what the engine's XML text may carry around the document: NUL padding and a byte order mark.
        /// </summary>
        public static void DebugXML(ref string xml)
        {
            if (xml != null)
            {
                xml = xml.Trim('\0', '\uFEFF');
            }
        }

        /// <summary>
        /// The property of the list whose tag or named id is id; null when there is none.
        /// </summary>
        public static ExtendedPropertyType GetExtendedPropertyByID(ExtendedPropertyType[] properties, int id)
        {
            if (properties == null)
            {
                return null;
            }
            foreach (ExtendedPropertyType property in properties)
            {
                PathToExtendedFieldType uri = property.ExtendedFieldURI;
                if ((uri.PropertyIdSpecified && uri.PropertyId == id)
                    || (uri.PropertyTag != null && Convert.ToInt32(uri.PropertyTag, uri.PropertyTag.StartsWith("0x") ? 16 : 10) == id))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// The directory entry named by the attribute of the domain's root (e.g. defaultNamingContext).
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(string attribute)
        {
            try
            {
                using (var rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    return new DirectoryEntry("LDAP://" + rootDse.Properties[attribute].Value);
                }
            }
            catch (Exception ex)
            {
                throw new EswADException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The GUID as an LDAP filter octet string (\xx per byte, in the GUID's byte order).
        /// </summary>
        public static string GetADGuidString(string guid)
        {
            return String.Concat(new Guid(guid).ToByteArray().Select(b => "\\" + b.ToString("x2")));
        }

        public static List<IPAddress> GetIPListFromDomain(string domain)
        {
            return Dns.GetHostAddresses(domain).ToList();
        }
    }
}
