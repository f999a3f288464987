/*
 * Three field-only holders, each pairing an integer Range with object or item info, with no
 * methods or shared state.
 */
using System;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;

namespace WELVATOR.UserControls
{
    public class SearchItemID
    {
        public int Range;
        public ObjectInfo ObjInfo;
    }

    public class SearchItemFullInfo
    {
        public int Range;
        public ItemInfo ItemInfo;
    }

    /// <summary>
    /// Its fields match SearchItemFullInfo, but as a separate type it cannot be used where that
    /// type is expected.
    /// </summary>
    public class WaitSearchItemFullInfo
    {
        public int Range;
        public ItemInfo ItemInfo;
    }

}
