/*
 * Mutable value type holding five public unsigned 64-bit identifiers; each defaults to zero.
 */
using System;

namespace AsyncClient.DataTypes.Full
{
    public struct IdParentId
    {
        public UInt64 Id;
        public UInt64 SubId;
        public UInt64 RootId;
        public UInt64 ParentId;
        public UInt64 ParentRootId;
    }
}
