using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using WELVATOR;
using WELVATOR.UGControls;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The preview of the chosen item or folder as the engine gives it: one tab per view with its text (the markup
    /// taken out: Mono's WebBrowser shows nothing) and the names of its attachments.
    /// </summary>
    public class UGPreviewTab : UGContainer
    {
        /// <summary>
        /// Search tabs (by workspace id) whose list shows a preview whatever their source.
        /// </summary>
        public static Dictionary<int, bool> ShowListPreviewBySearchId = new Dictionary<int, bool>();

        #region Fields

        private static readonly Regex _lineBreak = new Regex(@"<(br|hr|/tr|/p|/h\d|/div|/li)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex _cellEnd = new Regex(@"</td>", RegexOptions.IgnoreCase);
        private static readonly Regex _htmlTag = new Regex("<[^>]+>");
        private readonly TabControl _tabViews = new TabControl();
        private ObjId _waitingId;

        #endregion

        public UGPreviewTab()
        {
            mContainerName = "UGPreviewTab";
            _tabViews.Dock = DockStyle.Fill;
            Controls.Add(_tabViews);
            ControlFiller();
        }

        /// <summary>
        /// The views shown now: the caption and the text of each.
        /// </summary>
        public List<KeyValuePair<string, string>> Views
        {
            get { return _tabViews.TabPages.Cast<TabPage>().Select(p => new KeyValuePair<string, string>(p.Text, p.Controls[0].Text)).ToList(); }
        }

        protected override void InitDelegates()
        {
            mPublisher.DataPreviewGot -= OnDataPreviewGot;
            mPublisher.DataPreviewGot += OnDataPreviewGot;
        }

        private QueryState OnDataPreviewGot(ObjId id, DataInfo data, bool isNode, string toElement)
        {
            // A search tab shows the preview of a found item, whose folder is the file's.
            if ((toElement == ControlOwned.ToString() || ControlOwned > ControlOwned.Destination) && _waitingId != null && id == _waitingId)
            {
                InvokeIfRequired(() => ShowData(data));
            }
            return QueryState.GQST_STUB;
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                bool forMe = string.IsNullOrEmpty(toElement) || toElement == ControlOwned.ToString();
                switch (command)
                {
                    case UGCommand.SetListCurNode:
                        // A chosen folder is previewed until one of its items is chosen.
                        var objCount = (ObjCount)obj;
                        if (forMe && UGController.ShowPreview)
                        {
                            _waitingId = objCount.obj_id;
                            mPublisher.GetDataItem(objCount.obj_id, true);
                        }
                        break;
                    case UGCommand.GettingPreviewItem:
                        if (forMe)
                        {
                            _waitingId = (ObjId)obj;
                        }
                        break;
                    case UGCommand.ShowPreview:
                        if (forMe)
                        {
                            _waitingId = null;
                            InvokeIfRequired(() => ShowData((DataInfo)obj));
                        }
                        break;
                    case UGCommand.ClearCtrl:
                        if (forMe && (obj == null || obj as string == mContainerName))
                        {
                            InvokeIfRequired(() => ShowData(new DataInfo()));
                        }
                        break;
                    case UGCommand.DspchNotifyGot:
                        var notify = (Notify)obj;
                        if (forMe && (notify.Code == NotifyCode.NTFY_STARTED || notify.Code == NotifyCode.NTFY_CLEAR_FILE_INFO))
                        {
                            _waitingId = null;
                            InvokeIfRequired(() => ShowData(new DataInfo()));
                        }
                        break;
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Exception, "[UGPreviewTab]Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// One tab per view: its text, and below it the names of its attachments.
        /// </summary>
        private void ShowData(DataInfo data)
        {
            _tabViews.TabPages.Clear();
            foreach (Data view in data.Views)
            {
                var page = new TabPage(view.Caption ?? string.Empty);
                var text = new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    Dock = DockStyle.Fill,
                    BackColor = System.Drawing.SystemColors.Window,
                    Text = PlainText(view.StringValue)
                };
                page.Controls.Add(text);
                if (view.Files.Count > 0)
                {
                    var attachments = new ListBox { Dock = DockStyle.Bottom, Height = 60, IntegralHeight = false };
                    attachments.Items.AddRange(view.Files.Select(f => (object)f.Name).ToArray());
                    page.Controls.Add(new Label { Dock = DockStyle.Bottom, Height = 18, Text = ProductManager.ReadResource("App/Strings/UGPreviewTab/Attachments") });
                    page.Controls.Add(attachments);
                }
                _tabViews.TabPages.Add(page);
            }
        }

        /// <summary>
        /// The text of the engine's HTML: rows and breaks become lines, cells are parted by a space.
        /// </summary>
        public static string PlainText(string html)
        {
            string text = _cellEnd.Replace(_lineBreak.Replace(html ?? string.Empty, "\n"), " ");
            text = WebUtility.HtmlDecode(_htmlTag.Replace(text.Replace("\r", string.Empty).Replace("\n", "\r\n"), string.Empty));
            return text.Trim();
        }
    }
}
