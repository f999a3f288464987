/*
 * Mutable value type grouping three public unsigned 64-bit identifiers.
 */
using System;

namespace AsyncClient.DataTypes.Full
{
    public struct IdSubIdRootId
    {
        public UInt64 Id;
        public UInt64 SubId;
        public UInt64 RootId;

        /// <summary>
        /// Sets all three fields at once, each from the same-named argument.
        /// </summary>
        public IdSubIdRootId(UInt64 id, UInt64 subId, UInt64 rootId)
        {
            Id = id;
            SubId = subId;
            RootId = rootId;
        }
    }
}
