using AsyncClient.DataTypes.Full;
using WELVATOR.UGControls;
using LordaRio.UI.Controls;
using injector;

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

        /// <summary>
        /// How to reach the live mailbox with the same GUID.
        /// </summary>
        public ConnectionParameters ConnectParameters;

        /// <summary>
        /// The name of the live mailbox found.
        /// </summary>
        public string DestinationName;
    }
}
