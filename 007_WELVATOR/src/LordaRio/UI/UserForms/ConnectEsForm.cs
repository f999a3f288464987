using System.Drawing;
using LordaRio.UI.Common;
using belrara;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Connects to an Exchange server's mailboxes: a new connection, a saved one, or the original mailbox of an export.
    /// </summary>
    public class ConnectEsForm : ConnectForm
    {
        public ConnectEsForm(UGController controller, Icon icon, ConnectInfo info)
            : base(controller, icon)
        {
            FillFields(info, false);
        }

        public ConnectEsForm(UGController controller, Icon icon, string originalMailbox, string host)
            : base(controller, icon)
        {
            FillFields(new ConnectInfo { Host = host, Mailbox = originalMailbox }, false);
        }
    }

    /// <summary>
    /// Connects to the mailboxes of Office 365, whose host is fixed.
    /// </summary>
    public class ConnectO365Form : ConnectForm
    {
        public const string O365Host = "outlook.office365.com";

        public ConnectO365Form(UGController controller, Icon icon, ConnectInfo info)
            : base(controller, icon)
        {
            Text = ProductManager.ReadResource("App/Strings/ConnectO365Form/Caption");
            info.Host = O365Host;
            FillFields(info, true);
        }

        public ConnectO365Form(UGController controller, Icon icon)
            : this(controller, icon, new ConnectInfo())
        {
        }
    }
}
