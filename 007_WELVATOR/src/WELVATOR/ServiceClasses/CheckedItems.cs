/*
 * Holds a parent ObjId and the list of its checked child ObjIds.
 */
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;


namespace WELVATOR.ServiceClasses
{
    public class CheckedItems
    {
        public ObjId parent;
        public List<ObjId> checked_items = new List<ObjId>();
    }

}
