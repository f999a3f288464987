using System;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Key of an item inside its node (NodeInfo.Items). Value type, so two keys with the same identifiers are equal.
    /// </summary>
    public struct IdSubId
    {
        public UInt64 Id;
        public UInt64 SubId;

        public IdSubId(UInt64 id, UInt64 subId)
        {
            Id = id;
            SubId = subId;
        }
    }
}
