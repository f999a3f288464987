using System;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Identifier of an object together with its parent. A new ObjId has an all-zero Parent, which is the parent of the root.
    /// Two ObjIds are equal when their identifiers and their parents' identifiers are equal.
    /// </summary>
    public class ObjId : BaseId
    {
        #region Fields

        public UInt32 Type;
        private ObjId _parent;

        #endregion

        #region Properties

        public ObjId Parent
        {
            get { return _parent ?? (_parent = new ObjId()); }
            set { _parent = value; }
        }

        #endregion

        #region Equality

        private static bool SameId(ObjId a, ObjId b)
        {
            return a.Id == b.Id && a.SubId == b.SubId && a.RootId == b.RootId && a.Type == b.Type;
        }

        public override bool Equals(object obj)
        {
            ObjId other = obj as ObjId;
            return !ReferenceEquals(other, null) && SameId(this, other) && SameId(Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            return (Id ^ (SubId << 16) ^ (RootId << 32) ^ Type).GetHashCode();
        }

        public static bool operator ==(ObjId a, ObjId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ObjId a, ObjId b)
        {
            return !(a == b);
        }

        #endregion
    }
}
