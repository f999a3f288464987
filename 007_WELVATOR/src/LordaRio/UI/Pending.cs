// PENDING: placeholders of classes whose issues come later (new mailbox wizard: issue 17; SQL export: issue 18).
// Each is replaced by its real class; this file then goes.
using System.Drawing;
using System.Windows.Forms;
using belrara;

namespace LordaRio.UI.UserForms
{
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
