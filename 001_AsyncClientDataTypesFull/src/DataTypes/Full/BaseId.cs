using System;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Identifier of an object inside the opened file: the engine numbers its objects by Id within RootId, SubId tells items of one folder apart.
    /// </summary>
    public class BaseId
    {
        public UInt64 Id;
        public UInt64 SubId;
        public UInt64 RootId;
    }
}
