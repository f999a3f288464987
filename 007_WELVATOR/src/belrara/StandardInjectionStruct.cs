using AsyncClient.DataTypes.Full;
using WELVATOR.UGControls;

namespace belrara
{
    /// <summary>
    /// Result of searching for a mailbox node and the target id used for injection.
    /// </summary>
    public class StandardInjectionStruct
    {
        public UGTreeNode Mailbox;
        public bool Found;
        public ObjId DestinationId;
    }
}
