using System;

namespace LordaRio.UI.Common.License
{
    /// <summary>
    /// The product XML file is missing.
    /// </summary>
    public class XmlNotFoundException : Exception
    {
        public XmlNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A resource path names no node of the product or user XML.
    /// </summary>
    public class ResourceNotExistsException : Exception
    {
        public ResourceNotExistsException(string message) : base(message)
        {
        }

        public ResourceNotExistsException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
