using System;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The product XML fails its signature check or lacks data the program needs.
    /// </summary>
    public class InvalidSignException : Exception
    {
        public InvalidSignException(string message) : base(message)
        {
        }
    }
}
