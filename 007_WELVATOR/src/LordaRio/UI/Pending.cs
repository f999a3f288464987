// PENDING: placeholders of classes whose issues come later (connect dialogs: issue 16; new mailbox wizard: issue 17;
// SQL export: issue 18; SQL search: issue 13; search control: issue 12). Each is replaced by its real class; this file then goes.
using System.Drawing;
using System.Windows.Forms;
using belrara;

namespace LordaRio.UI.UserForms
{
    public class ConnectEsForm : Form
    {
        public ConnectEsForm(UGController controller, Icon icon, ConnectInfo info) { }
        public ConnectEsForm(UGController controller, Icon icon, string originalMailbox, string host) { }
    }

    public class ConnectO365Form : Form
    {
        public ConnectO365Form(UGController controller, Icon icon, ConnectInfo info) { }
        public ConnectO365Form(UGController controller, Icon icon) { }
    }

    public class ConnectSqlForm : Form
    {
        public ConnectSqlForm(UGController controller, ConnectInfo info) { }
        public ConnectSqlForm(UGController controller) { }
    }
}

namespace LordaRio.UI
{
    public class SqlInjectionController
    {
        public SqlInjectionController(UGController controller) { }
    }
}

namespace LordaRio.Exchange
{
    using LordaRio.UI;

    public class MailboxCreator
    {
        public string Server;
        public string ServerUserName;
        public string ServerPassword;
        public string UserLogonName;
        public string Password;
        public bool DatabaseIsMounted;
        public bool CreateMailboxByIp(string user, string password, string server, out string exception) { exception = null; return false; }
        public bool CreateMailboxByName(string user, string password, string server, out string exception) { exception = null; return false; }
    }

    public class WizardForm : Form
    {
        public WizardForm(string title, object data, string back, string next, string create, string cancel) { Data = data; }
        public object Data { get; private set; }
        public void AddPage(UserControl page) { }
        public void RefreshView(int page) { }
    }

    public class ServerSettingsPage : UserControl
    {
        public ServerSettingsPage(string domain, string user, string password) { }
        public ServerSettingsPage(UGController controller) { }
    }

    public class UserInformationPage : UserControl { }

    public class MailboxSettingsPage : UserControl { }
}

namespace LordaRio.UI
{
    using AsyncClient.DataTypes.Full;
    using LordaRio.UI.Controls;
    using LordaRio.UI.UserControls;
    using WELVATOR;

    public partial class DbMainForm
    {
        private void EnableDestinationTab() { }
        private void ShowDestinationDialog() { }
        private void OnConnectedNotify(ConnectInfo info) { }
        private void LoadConnectionInfo(ConnectInfo info) { }
        private void RemoveSavedConnections(ConnectInfo info) { }
        private void DisconnectConnection(ConnectInfo info) { }
        private void ShowStandardInjectionForm() { }
        private void AddMailboxInfo(UGTreeNode mailbox, string xml) { }
        private void RequestMailboxes() { }
    }
}

namespace LordaRio.UI
{
    using System.Collections.Generic;
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using LordaRio.UI.Controls;
    using WELVATOR;

    public partial class UGController
    {
        public bool IsServerConnected(ConnectInfo info) { return false; }
        public bool ConnectToServer(ref ConnectInfo info, bool selectMailbox) { return false; }
        public void OnGotItemConnection(ItemInfo item, ObjId folderId) { }
        public void OnFolderCreateEs(NodeInfo folder, ObjId parentId) { }
        public void UnselectExportedItems() { }
        public bool CreateItemInFolder(UGTreeNode node, string xml) { return false; }
        public void ClearInjectionStatus(ControlOwned controlOwned) { }
        public bool AllNodesGot(UGTreeNode node, bool recursive) { return true; }
        public UGTreeNode ItemInUGTreeNode(UGTreeNode node, ObjId id) { return null; }
        public UGTreeNode ItemIsNode(UGTreeNode node, ObjId id) { return null; }
        public void StartStandardInjection(object obj) { }
        public void StartSearchStandardInjection(object obj) { }
        public bool CheckOriginalMailboxFromNode(UGTreeNode node, ObjId destination) { return false; }
        public ObjId GetMailboxIdFromNode(UGTreeNode node) { return null; }
        public void StartItemsInjection(UGTreeNode node, List<ObjId> items, ControlOwned controlOwned = ControlOwned.Unknown, bool dragAndDrop = false) { }
        public void StartInjection(object obj) { }
    }
}
