using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace injector
{
    /// <summary>
    /// Whom to connect as, and where: the host (domain), the account and, for an export into the original mailbox,
    /// the mailbox GUID and the mailbox to impersonate (sourceName).
    /// </summary>
    public class ConnectionParameters
    {
        public string domain;
        public string username;
        public string password;
        public string guid;
        public string sourceName;
    }

    /// <summary>
    /// The root nodes of a new connection: the server node and the mailboxes or databases under it.
    /// </summary>
    public class ConnectionNodes
    {
        public List<NodeInfo> RootNodes = new List<NodeInfo>();
    }
}
