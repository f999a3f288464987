using System;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Exceptions
{
    /// <summary>
    /// Raised by an engine when a request fails; Code is the notification the client sends for it.
    /// </summary>
    public class EngineException : Exception
    {
        public NotifyCode Code;

        public EngineException(NotifyCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
