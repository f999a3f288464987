/*
 * Builds an HTML recovery report inside the wizard's WebBrowser control, updates it as each file
 * is recovered, and saves a copy of it to disk. The public Call, Set and On methods may be called
 * from worker threads: each one locks _syncObject, runs its work directly on the UI thread or
 * queues it there with BeginInvoke, and drops the call when _syncObject is null. The report is
 * built in order: WriteReportHeader writes a new page, WriteStartFileInfo opens a file section and
 * its first rows, AddReportText and AddRightColText extend the current right-hand cell,
 * WriteEndFileInfo adds the result rows, and WriteEndRecoverInfo adds the footer and saves the
 * file. SecondColElement is the state these methods share: it is the right cell of the last row
 * AppendTableSection added, and it is cleared whenever a new file section or the footer begins.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Net;
using WELVATOR.UGControls;

using FenlaZo;
namespace belrara
{
    internal partial class Panels : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Invokes OnEndRecover(string, integer, string).
        /// </summary>
        public void CallEndRecover(string text, int RecoverCode, string lastRecoveryProduct)
        {
            // A null _syncObject silently drops the call, so nothing reaches OnEndRecover until
            // the lock object exists. The same guard and lock pattern repeats in every
            // cross-thread entry point below.
            if (this._syncObject != null)
            {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            this.OnEndRecover(text, RecoverCode, lastRecoveryProduct);
                            return;
                        });
                        // BeginInvoke only queues the delegate and returns at once. The lock is
                        // released before OnEndRecover actually runs on the UI thread, so the lock
                        // serialises the queuing, not the report update itself.
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        this.OnEndRecover(text, RecoverCode, lastRecoveryProduct);
                    }
                }
            }
        }

        public void SetStatusLabel(string text)
        {
            // Passes id 0. The two-argument overload never reads id, so both overloads behave the
            // same.
            this.SetStatusLabel(text, 0);
        }

        public void SetStatusLabel(string text, int id)
        {
            if (this._syncObject != null)
            {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            // The StatusChangeArg is created inside the delegate, so with
                            // BeginInvoke it is built on the UI thread when the queued call runs.
                            StatusChangeArg arg = new StatusChangeArg(text);
                            this.fr(this, arg);
                            return;
                        });
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        StatusChangeArg arg = new StatusChangeArg(text);
                        this.fr(this, arg);
                    }
                }
            }
        }

        public void OnWrapperLog(string strToLog)
        {
            if (this._syncObject != null)
            {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            // Every wrapper message is prefixed with "Wrapper: " and logged at
                            // info level, so these lines can be told apart from the control's own
                            // log entries.
                            this.Log(Installation.LogType.info, "Wrapper: " + strToLog);
                            return;
                        });
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        this.Log(Installation.LogType.info, "Wrapper: " + strToLog);
                    }
                }
            }
        }

        /// <summary>
        /// res is never read. The only effect is an AddReportText call with an empty string, made
        /// on the UI thread.
        /// </summary>
        public void OnRecoverEnds(int res)
        {
            if (this._syncObject != null)
            {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            this.AddReportText("");
                            return;
                        });
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        this.AddReportText("");
                    }
                }
            }
        }

        public void SetProgressBar(int percent)
        {
            // Passes id 0, which the overload below does not use.
            this.SetProgressBar(percent, 0);
        }

        public void SetProgressBar(int percent, int id)
        {
            if (this._syncObject != null)
            {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            // As in SetStatusLabel, the argument object is built inside the
                            // delegate. The percent value is passed through unchecked.
                            ProgressChangeArg arg = new ProgressChangeArg(percent);
                            this.fs(this, arg);
                            return;
                        });
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        ProgressChangeArg arg = new ProgressChangeArg(percent);
                        this.fs(this, arg);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread (through CallFileErrorInfo) and adds a "Recovery failed" row with
        /// the encoded message.
        /// </summary>
        private void OnFileRecoverError(string errorMessage)
        {
            WriteFileErrorInfo(errorMessage);
        }

        public void CallFileErrorInfo(string errorMessage)
        {
            if (this._syncObject != null) {
                lock (this._syncObject)
                {
                    if (this.InvokeRequired)
                    {
                        EmptyDelegate TempInvoker = (delegate
                        {
                            this.OnFileRecoverError(errorMessage);
                            return;
                        });
                        this.BeginInvoke(TempInvoker);
                    }
                    else
                    {
                        this.OnFileRecoverError(errorMessage);
                    }
                }

            }
        }

        /// <summary>
        /// Joins every stored message into Info divs without HTML-encoding them. Because text
        /// starts as null, an empty pReportMessages returns null and not an empty string. Example:
        /// ["a", "b"] gives "&lt;div class=Info&gt;a&lt;/div&gt;&lt;div
        /// class=Info&gt;b&lt;/div&gt;".
        /// </summary>
        private string GetReportMessages()
        {
            string text = null;
            foreach (string current in this.pReportMessages)
            {
                text = text + "<div class=Info>" + current + "</div>";
            }
            return text;
        }

        /// <summary>
        /// Appends raw HTML to the right cell of the last added row. The text is dropped when there
        /// is no such cell, or when the cell has been removed from the document (Parent is null).
        /// Logging and scrolling happen either way.
        /// </summary>
        private void AddRightColText(string text, bool newString)
        {
            if (this.SecondColElement != null && this.SecondColElement.Parent != null)
            {
                if (this.SecondColElement.InnerHtml != null)
                {
                    // A "<br>" is put in front only when newString is set and the cell's InnerHtml
                    // is non-null. With newString false, the text continues the cell's current
                    // line; for example, "Pass 1 " then "done" reads "Pass 1 done".
                    if (newString)
                    {
                        text = text.Insert(0, "<br>");
                    }
                }
                this.SecondColElement.InnerHtml += text;
            }
            this.Log(Installation.LogType.info, "AddRightColText: " + text);
            this.CheckForScroll();
        }

        /// <summary>
        /// Adds one new single-row, two-cell table to the last child of the body, which is normally
        /// the div that AppendFileSection just created. It returns without adding anything when
        /// there is no document or body, or when the body has no children. Because the new right
        /// cell becomes SecondColElement, later AddRightColText calls write into this row.
        /// </summary>
        private void AppendTableSection(string left, string right)
        {
            WebBrowser wMessages = wizard.wMessages;
            if (wMessages.Document == null || wMessages.Document.Body == null)
            {
                return;
            }
            HtmlElementCollection children = wMessages.Document.Body.Children;
            if (children.Count > 0)
            {
                HtmlElement parent = children[children.Count - 1];
                if (parent != null)
                {
                    HtmlElement table = wMessages.Document.CreateElement("table");
                    if (table != null)
                    {
                        table.Style = this.ReportTableStyle;
                        parent.AppendChild(table);
                        HtmlElement tableBody = wMessages.Document.CreateElement("tbody");
                        if (tableBody != null)
                        {
                            table.AppendChild(tableBody);
                            HtmlElement row = wMessages.Document.CreateElement("tr");
                            if (row != null)
                            {
                                tableBody.AppendChild(row);
                                HtmlElement leftCell = wMessages.Document.CreateElement("td");
                                if (leftCell != null)
                                {
                                    leftCell.Style = this.ReportTableFirstColStyle;
                                    // The left cell's text is wrapped in a fixed 17em div, so the
                                    // label column keeps the same width in every separate table.
                                    leftCell.InnerHtml = "<div style=\"width:17em\">" + left + "</div>";
                                    row.AppendChild(leftCell);
                                }
                                HtmlElement rightCell = wMessages.Document.CreateElement("td");
                                if (rightCell != null)
                                {
                                    row.AppendChild(rightCell);
                                    rightCell.InnerHtml = right;
                                    if (left == this.ReportTableFileSectionName 
                                        || left == ReportTableLocationOfLogFiles 
                                        || left == this.ReportTableResultLocationSectionName 
                                        || left == this.ReportTableAnalysisSectionName)
                                    {
                                        // For file, log-location, result-location and analysis
                                        // rows, the right cell is rewritten with break-all
                                        // wrapping, so long paths break anywhere and do not widen
                                        // the table.
                                        rightCell.InnerHtml = "<div style=\"word-break:break-all\">" + right + "</div>";
                                    }
                                    this.SecondColElement = rightCell;
                                }
                            }
                        }
                    }
                    this.CheckForScroll();
                }
            }
        }
        /// <summary>
        /// Clearing SecondColElement first stops text meant for the new file from landing in the
        /// previous file's cell before its first row exists. The color string is added directly
        /// after ReportFileSectionStyle. The method returns null, and adds nothing, when there is
        /// no body.
        /// </summary>
        private HtmlElement AppendFileSection(string color)
        {
            WebBrowser wMessages = wizard.wMessages;
            this.SecondColElement = null;
            string tagName = "div";
            if (wMessages.Document.Body != null)
            {
                HtmlElement htmlElement = wMessages.Document.CreateElement(tagName);
                htmlElement.Style = this.ReportFileSectionStyle + color;
                wMessages.Document.Body.AppendChild(htmlElement);
                CheckForScroll();
                return htmlElement;
            }
            return null;
        }

        private void WriteReportToDisk()
        {
            // Uses the current time for the file name. WriteEndRecoverInfo instead passes the
            // session start time.
            WriteReportToDisk(DateTime.Now, true);
        }

        /// <summary>
        /// The report is saved to AppDataPath, then the ReportsFolder resource (default "Reports"),
        /// then CurrentProduct. The name is RecoverySession_DD-MM-YYYY_HH-mm-ss.html; for example,
        /// Day 5, Month 3, Hour 9, Minute 7 and Second 4 give "05-03-…_09-07-04". The folder is
        /// created even when there is no document to save.
        /// </summary>
        private void WriteReportToDisk(DateTime recoverStartTime, bool reportCompleted)
        {
            string folder = this._inst.AppDataPath;
            if (!folder.EndsWith("\\"))
            {
                folder += '\\';
            }
            folder += this._inst.Resource("App/Resources/ui/ReportsFolder", "Reports");
            folder = folder + "\\" + this._inst.CurrentProduct;
            Directory.CreateDirectory(folder);
            string fileName = string.Format("RecoverySession_{0:D2}-{1:D2}-{2:D4}_{3:D2}-{4:D2}-{5:D2}.html", new object[]
			{
				recoverStartTime.Day,
				recoverStartTime.Month,
				recoverStartTime.Year,
				recoverStartTime.Hour,
				recoverStartTime.Minute,
				recoverStartTime.Second
			});

            if (wizard.wMessages.Document == null)
            {
                return;
            }
            HtmlElementCollection htmlTags = wizard.wMessages.Document.GetElementsByTagName("html");
            if (htmlTags != null && htmlTags.Count > 0)
            {
                HtmlElement html = htmlTags[0];
                HtmlElementCollection heads = wizard.wMessages.Document.GetElementsByTagName("head");
                if (heads != null && heads.Count > 0)
                {
                    // Removes any "files" meta from an earlier save first, so saving the same
                    // report again leaves only one such meta.
                    HtmlElementCollection metas = wizard.wMessages.Document.GetElementsByTagName("meta");
                    foreach (HtmlElement meta in metas)
                    {
                        if (!string.IsNullOrEmpty(meta.GetAttribute("files")))
                        {
                            meta.OuterHtml = "";
                        }
                    }
                    HtmlElement filesMeta = wizard.wMessages.Document.CreateElement("meta");
                    string recoveredFiles = null;
                    // The recovered paths are joined with a semicolon after each one, for example
                    // "C:\a.db;C:\b.db;".
                    foreach (FileToRecover file in _limit.Items)
                    {
                        recoveredFiles = recoveredFiles + file.Path + ";";
                    }
                    filesMeta.SetAttribute("files", recoveredFiles);
                    heads[heads.Count - 1].AppendChild(filesMeta);
                    // The content attribute stores the offset of "</HTML>" in the page, but
                    // writing that number moves the closing tag. The loop therefore repeats until
                    // the offset it wrote matches the one it reads afterwards. Example: 500 is
                    // written, the tag moves to 514, 514 is written, and the tag stays at 514, so
                    // the loop stops. The start values 1 and 0 force the first pass.
                    int closingTag = 1;
                    int closingTagAfter = 0;
                    while (closingTagAfter != closingTag)
                    {
                        closingTag = html.OuterHtml.IndexOf("</HTML>");
                        filesMeta.SetAttribute("content", closingTag.ToString(CultureInfo.InvariantCulture));
                        closingTagAfter = html.OuterHtml.IndexOf("</HTML>");
                    }
                }
                // The saved text comes from the live document's markup. The link rewriting below
                // changes only this string, so the links on screen keep their openfile: scheme.
                string page = html.OuterHtml;
                try
                {
                    string anchorStart = "<A href=\"";
                    var openFile = "openfile:";
                    // The search is case-sensitive, so only anchors that appear exactly as <A
                    // href="openfile: are rewritten.
                    int index = page.IndexOf(anchorStart + openFile);
                    while (index != -1)
                    {
                        // openFile.Length - 5 is 4, so this removes the four characters after the quote
                        // and keeps "file:". Every "openfile:" link in the saved file then becomes
                        // a plain file link.
                        page = page.Substring(0, index + anchorStart.Length) + page.Substring(index + anchorStart.Length + (openFile.Length - 5));
                        index = page.IndexOf(anchorStart + openFile);
                    }
                    // This runs after the replacements. No "openfile:" link is left, so
                    // LastIndexOf returns -1 and no link is changed twice.
                    index = page.LastIndexOf(anchorStart + openFile);
                    if (index != -1)
                    {
                        page = page.Substring(0, index + anchorStart.Length) + page.Substring(index + anchorStart.Length + (openFile.Length - 5));
                    }
                }
                catch (Exception e)
                {

                    Log(Installation.LogType.error, "WriteReportToDisk Error: " + e.Message + " " + e.StackTrace);
                }

                // The file is written even when the rewriting above threw, in which case the page
                // is saved with part or none of its links changed. ReportPath is set only after a
                // successful write.
                System.IO.File.WriteAllText(folder + "\\" + fileName, page);

                ReportPath = folder + "\\" + fileName;
                // ft is called only when reportCompleted is true. Both callers of this method pass
                // true.
                if (reportCompleted)
                {
                    ft(this, null);
                }
            }
        }

        /// <summary>
        /// Closes the report with a separator line and a footer holding the remark and the end
        /// text, then saves it under the session start time. The reset of SecondColElement keeps
        /// later AddRightColText calls from writing into the last file's table.
        /// </summary>
        private void WriteEndRecoverInfo()
        {
            WebBrowser wMessages = wizard.wMessages;
            this.SecondColElement = null;
            if (wMessages.Document.Body != null)
            {
                HtmlElement htmlElement = wMessages.Document.CreateElement("hr");
                htmlElement.Style = this.ReportFooterSeparatorStyle;
                wMessages.Document.Body.AppendChild(htmlElement);
                htmlElement = wMessages.Document.CreateElement("<div class=\"page\">");
                htmlElement.Style = this.ReportPageClassStyle;
                htmlElement.InnerHtml = "<p>" + this.RecoveryFooterRemark;
                htmlElement.InnerHtml = htmlElement.InnerHtml + "<p>" + this.ReportFooterEndReport + "<p>";
                wMessages.Document.Body.AppendChild(htmlElement);
                WriteReportToDisk(_recoverySessionStartTime, true);
            }
            this.CheckForScroll();
        }
        /// <summary>
        /// Adds a file's result rows in a fixed order: result text, associated files, elapsed time,
        /// analysis, result link, launch link, recoverability, log folder and, for trial licenses,
        /// a purchase link. i is not used. Each row goes into the current file section through
        /// AppendTableSection.
        /// </summary>
        private void WriteEndFileInfo(int i, int result, string product, string path, string resultpath, string[] AsscociatedFiles, ORWrapper.RecoveryResults results)
        {
            string section;
            bool flag = false;
            bool success = false;
            string content = "";
            if (this._license == ui.LicenseVersion.trail)
            {
                flag = true;
            }

            // GetCodeInfo fills in content with the message for the result code and success with
            // whether it counts as a success. Both are used by every section below.
            ORRetCodeAnalyzer.GetCodeInfo(result, this._inst, ref content, ref success);

            if (_inst != null)
            {
                if (success)
                {
                    this.Log(Installation.LogType.info, "Source file:" + path + "; Recovered to:" 
                        + resultpath + "; With code:" + result.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    this.Log(Installation.LogType.error, 
                        "Source file:" + path + "; Failed with code:" + result.ToString(CultureInfo.InvariantCulture));
                }
            }

            // The result message is added as a new line in the right cell of the most recently
            // added row, before any of this method's own rows exist.
            this.AddRightColText(content, true);
            int index = 0;
            if (success)
            {
                content = "<DIV style=\"WORD-BREAK: break-all\">";
                // Each associated path is HTML-encoded and separated by <br>, for example ["a.db",
                // "a.log"] gives a.db<br>a.log inside a break-all DIV. The row is added only when
                // the array is non-empty.
                if (AsscociatedFiles != null)
                {
                    section = this.ReportTableAssociatedFileSectionName;
                    for (index = 0; index < AsscociatedFiles.Length; index++)
                    {
                        content += WebUtility.HtmlEncode(AsscociatedFiles[index]);
                        if (index != AsscociatedFiles.Length - 1)
                        {
                            content += "<br>";
                        }
                    }
                    content += "</DIV>";
                    if (AsscociatedFiles.Length > 0)
                    {
                        this.AppendTableSection(section, content);
                        this.Log(Installation.LogType.info, section + "  " + content);
                    }
                }
            }
            section = this.ReportTableFileRecoveryTime;
            content = "";
            // Days are shown only when there is at least one. The "0#" format pads each part to
            // two digits: 1 day 2:03:04 gives "01:02:03:04", and 5 minutes 9 seconds gives
            // "00:05:09".
            if (this._timeElapsed.Days > 0)
            {
                content = this._timeElapsed.Days.ToString("0#") + ":";
            }
            content += this._timeElapsed.Hours.ToString("0#") + ":" + this._timeElapsed.Minutes.ToString("0#") + ":" + this._timeElapsed.Seconds.ToString("0#");
            this.AppendTableSection(section, content);
            // The analysis row needs a successful result whose code is not an NDR code and not
            // -1000. It lists "name: value" only where the matching description is non-empty. If
            // every description is empty, an empty row is still added.
            if (!ORRetCodeAnalyzer.IsCodeNdr(result) && result != -1000)
            {
                if (success)
                {
                    section = this.ReportTableAnalysisSectionName;
                    content = "";
                    if (results.ArrNames != null && results.ArrNames.Length > 0 && results.ArrDesc != null && results.ArrDesc.Length > 0)
                    {
                        for (index = 0; index < results.ArrNames.Length; index++)
                        {
                            if (results.ArrDesc[index].Length > 0)
                            {
                                content += WebUtility.HtmlEncode(results.ArrNames[index]) + ": " + WebUtility.HtmlEncode(results.ArrValues[index]) + "<br>";
                            }
                        }
                        this.AppendTableSection(section, content);
                        this.Log(Installation.LogType.info, section + "  " + content);
                    }
                }
            }
            content = "";
            section = this.ReportTableResultLocationSectionName;
            if (resultpath != null)
            {
                if (success)
                {
                    // SetPathEnd may change resultpath by reference. This happens before the path
                    // is used in the link's target and in its visible text.
                    SetPathEnd(ref resultpath);
                    byte[] bytes = Encoding.UTF8.GetBytes(resultpath);
                    string utf8Path = Encoding.UTF8.GetString(bytes);
                    // The openfile: link works in the live view. WriteReportToDisk turns it into a
                    // file: link in the saved copy.
                    string link = string.Format("<a href=\"openfile:{0}\"> {1} </a>", WebUtility.HtmlEncode(utf8Path), WebUtility.HtmlEncode(resultpath));
                    content += link;
                    // The result location row is left out when the current product is "adr",
                    // whatever its case.
                    if (this._inst.CurrentProduct.ToLower() != "adr")
                    {
                        this.AppendTableSection(section, content);
                    }
                }
            }
            section = "";
            content = "";
            // The launch link is offered only for the listed product codes, and for "qbr" only
            // when the installation is not a suite.
            if (product == "lnr" || product == "myr" || product == "ibr" || product == "msr" || product == "ora" || product == "sar" || (product == "qbr" && !this._inst.IsSuite))
            {
                if (resultpath != null)
                {
                    if (success)
                    {
                        // The placeholders are {0} for the encoded result path, {1} for the link
                        // text and {2} for the product, giving an href of launchexec:path;product.
                        // The empty section leaves the left cell blank.
                        content = "<a class=\"mainlink\" href=\"launchexec:{0};{2}\"> {1} </a>";
                        if (product.ToLower() == "qbr")
                        {
                            content = string.Format(content, WebUtility.HtmlEncode(resultpath), this.QbrLaunchSetCompanyTime, product);
                        }
                        else
                        {
                            content = string.Format(content, WebUtility.HtmlEncode(resultpath), this.LaunchExecText, product);
                        }

                        this.AppendTableSection(section, content);
                    }
                }
            }

            if (!ORRetCodeAnalyzer.IsCodeNdr(result) && result != -1000)
            {
                // The recoverability row needs a successful result, a code that is not NDR and not
                // -1000, and a non-null ArrRating.
                if (success && results.ArrRating != null)
                {
                    content = "";
                    section = this.ReportTableRecoverabilitySectionName;
                    content = RatingNotSupported;
                    if (results.ArrRating.Length > 0)
                    {
                        // Rating "3" is shown as good, "2" as average, and any other first value
                        // as low. An empty array shows "not supported".
                        if (string.Compare(results.ArrRating[0], "3") == 0)
                        {
                            content = RatingGood;
                        }
                        else if (string.Compare(results.ArrRating[0], "2") == 0)
                        {
                            content = RatingAverage;
                        }
                        else
                        {
                            content = RatingLow;
                        }
                    }

                    this.AppendTableSection(section, content);
                }
            }

            section = this.ReportTableLocationOfLogFiles;
            // The log folder row is added for every file, success or failure. The path gets a
            // trailing backslash and is used unencoded, both as the openfile: link target and as
            // its text.
            string logFolder = this._inst.GetProductFolder();
            if (!logFolder.EndsWith("\\"))
            {
                logFolder += "\\";
            }
            content = string.Format("<a href=\"openfile:{0}\">{1}</a>", logFolder, logFolder);
            this.AppendTableSection(section, content);
            content = "";
            // flag was set at the top only for the trail license. The link text is PurchaseProduct
            // followed by the product's display name, which falls back to the raw product code.
            if (flag)
            {
                section = "";
                content = string.Format("<a href=\"{0}\">{1} {2}<a>", this.OrderUrl, PurchaseProduct, this._inst.Resource("App/Resources/DllStrings/" + this._inst.CurrentProduct + "/gen/Product", this._inst.CurrentProduct));
                this.AppendTableSection(section, content);
            }
            this.CheckForScroll();
        }
 
        /// <summary>
        /// Opens a new file section and adds its name, date and size row and its type row. Section
        /// backgrounds alternate: an even i gives light grey. An odd i gives black when the
        /// system's window text color is white, and white otherwise. For example, i = 3 becomes 1
        /// and takes the second branch.
        /// </summary>
        private void WriteStartFileInfo(int i, string path)
        {
            try
            {
                this.Log(Installation.LogType.info, "Start recover of file: " + path);
                if ((i %= 2) == 0)
                {
                    this.AppendFileSection("#E0E0E0");
                }
                else
                {
                    if (System.Drawing.SystemColors.WindowText.ToArgb() == System.Drawing.Color.White.ToArgb())
                    {
                        this.AppendFileSection("black");
                    }
                    else
                    {
                        this.AppendFileSection("white");
                    }
                }
                // The section div is appended before this point. If FileInfo throws (for example,
                // the file is gone), the file still has an empty section and only the error is
                // logged.
                string section = this.ReportTableFileSectionName;
                string content = "<b>";
                content = content + WebUtility.HtmlEncode(path) + "</b><br>";
                FileInfo fileInfo = new FileInfo(path);
                DateTime lastWrite = fileInfo.LastWriteTime;
                CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
                // The thread culture is switched briefly so that the date format uses the UI
                // language's names and order. It is restored right after formatting.
                Thread.CurrentThread.CurrentCulture = GetCulture(Installation.CurrentLanguage);
                string tablefiletimeformat = this.ReportTableFileTimeFormat;
                content += lastWrite.ToString(tablefiletimeformat);
                Thread.CurrentThread.CurrentCulture = currentCulture;
                content += "<br>";
                long length = fileInfo.Length;
                // The "#,#" format gives an empty string for 0, so 0 is written explicitly.
                // Example: 1234567 gives "1,234,567 bytes", and 0 gives "0 bytes".
                string size = length.ToString("#,#", CultureInfo.InvariantCulture);
                if (size.Length == 0 && length == 0L)
                {
                    size = "0";
                }
                size += " bytes";
                content += size;
                this.AppendTableSection(section, content);
                this.Log(Installation.LogType.info, "File Size: " + content);
                section = this.ReportTableTypeSectionName;
                content = FileToRecover.GetFileType(path);
                this.AppendTableSection(section, content);
                this.Log(Installation.LogType.info, "File Type: " + content);
                this.CheckForScroll();
            }
            catch (Exception exception)
            {
                this.Log(Installation.LogType.error, "WriteStartFileInfo Error:" + exception.Message);
            }
        }

        /// <summary>
        /// Adds a row with an empty right cell. That cell becomes SecondColElement, so progress
        /// text from AddReportText and the result message fill it.
        /// </summary>
        private void WriteRecoveryInProgress()
        {
            this.AppendTableSection(this.ReportTableRecoverySectionName, "");
        }

        /// <summary>
        /// Maps the two-letter UI language codes to specific cultures. Chinese is keyed as "cn",
        /// not "zh". Null or unknown codes fall back to en-US.
        /// </summary>
        private CultureInfo GetCulture(string language)
        {
            if (language != null)
            {
                switch (language)
                {
                    case "en":
                        return new CultureInfo("en-US");

                    case "de":
                        return new CultureInfo("de-DE");

                    case "fr":
                        return new CultureInfo("fr-FR");

                    case "es":
                        return new CultureInfo("es-ES");

                    case "it":
                        return new CultureInfo("it-IT");

                    case "pt":
                        return new CultureInfo("pt-PT");

                    case "cn":
                        return new CultureInfo("zh-CN");
                }
            }
            return new CultureInfo("en-US");
        }

        /// <summary>
        /// Builds the report's first page from template: a UTF-16 content-type meta, the report
        /// name with the current time, the product that created it, build stamps and the license
        /// text. OpenNew(false) then replaces everything already in the browser with this page, so
        /// call it before any file section.
        /// </summary>
        private void WriteReportHeader()
        {
            WebBrowser wMessages = wizard.wMessages;
            this.template = this.template.Replace("<head>", "<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-16\"/>");
            string page = this.template + "<body><div class=\"page\" style=\"" + this.ReportPageClassStyle + "\">";
            DateTime now = DateTime.Now;
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = this.GetCulture(Installation.CurrentLanguage);
            string reportHederTimeFormat = this.ReportHederTimeFormat;
            string header = "<p>" + this.ReportHederName;
            header += "<br>";
            header += now.ToString(reportHederTimeFormat);
            Thread.CurrentThread.CurrentCulture = currentCulture;
            header += "<p>";
            header = header + this.ReportHeaderCreatedBy + " " + this._inst.Resource("App/Resources/DllStrings/" + this._inst.CurrentProduct + "/gen/Product", this._inst.CurrentProduct);
            DateTime uiBuildTime = DateTime.Now;
            DateTime engineBuildTime = DateTime.Now;
            string reportHeaderBuildFormat = this.ReportHeaderBuildFormat;
            string buildInfo = "";
            string text4 = "";
            // The UI build stamp is read from the running executable. If that fails, no " / UI"
            // part is added.
            if (Misc.RetrieveLinkerTimestamp(Application.ExecutablePath, ref uiBuildTime, ref text4))
            {
                buildInfo = buildInfo + " / UI " + uiBuildTime.ToString(reportHeaderBuildFormat);
            }
            // The engine DLL checked follows _recoverLicense, while the license text at the end
            // follows _license. Trial builds prefer <product>dd.dll and fall back to
            // <product>demo.dll. Other builds prefer <product>df.dll and fall back to
            // <product>dll.dll. Example: "lnr" on trial checks ProductPath\lnrdd.dll and appends "
            // / LNR <time>".
            if (this._recoverLicense == ui.LicenseVersion.trail)
            {
                string demoDll = this._inst.ProductPath(this._inst.CurrentProduct) + "\\" + this._inst.CurrentProduct + "demo.dll";
                string ddDll = this._inst.ProductPath(this._inst.CurrentProduct) + "\\" + this._inst.CurrentProduct + "dd.dll";
                if (System.IO.File.Exists(ddDll))
                {
                    if (Misc.RetrieveLinkerTimestamp(ddDll, ref engineBuildTime, ref text4))
                    {
                        buildInfo += " / " + this._inst.CurrentProduct.ToUpper() + " " + engineBuildTime.ToString(reportHeaderBuildFormat);
                    }
                }
                else if (System.IO.File.Exists(demoDll) && Misc.RetrieveLinkerTimestamp(demoDll, ref engineBuildTime, ref text4))
                {
                    buildInfo += " / " + this._inst.CurrentProduct.ToUpper() + " " + engineBuildTime.ToString(reportHeaderBuildFormat);
                }
            }
            else
            {
                string dllDll = this._inst.ProductPath(this._inst.CurrentProduct) + "\\" + this._inst.CurrentProduct + "dll.dll";
                string dfDll = this._inst.ProductPath(this._inst.CurrentProduct) + "\\" + this._inst.CurrentProduct + "df.dll";
                if (System.IO.File.Exists(dfDll))
                {
                    if (Misc.RetrieveLinkerTimestamp(dfDll, ref engineBuildTime, ref text4))
                    {
                        buildInfo += " / " + this._inst.CurrentProduct.ToUpper() + " " + engineBuildTime.ToString(reportHeaderBuildFormat);
                    }
                }
                else if (System.IO.File.Exists(dllDll) && Misc.RetrieveLinkerTimestamp(dllDll, ref engineBuildTime, ref text4))
                {
                    buildInfo += " / " + this._inst.CurrentProduct.ToUpper() + " " + engineBuildTime.ToString(reportHeaderBuildFormat);
                }
            }

            if (this._inst != null)
            {
                this.Log(Installation.LogType.info, "Buildinfo info:|" + buildInfo);
            }

            header += buildInfo;
            string name = Enum.GetName(typeof(ui.LicenseVersion), this._license);
            header += "<br>";
            // The license text is looked up under the enum member's name, with "Unknown version"
            // as the fallback.
            header += this._inst.Resource("App/Resources/ui/statusStrip/toolStripStatusLabelLicense/Text[@Name='" + name + "']", "Unknown version");
            page = page + header + "</div></body></html>";
            wMessages.Document.OpenNew(false);
            wMessages.Document.Write(page);
            this.CheckForScroll();
        }

        /// <summary>
        /// Scrolls the last element of the whole document into view, so the newest rows stay
        /// visible. Nothing happens when the browser's scroll bars are disabled.
        /// </summary>
        private void CheckForScroll()
        {
            if (this.wMessages.ScrollBarsEnabled)
            {
                this.wMessages.Document.All[this.wMessages.Document.All.Count - 1].ScrollIntoView(false);
            }
        }

        /// <summary>
        /// Every string is stored as given in pReportMessages for GetReportMessages. When the
        /// resource lookup returns the string itself, the text is used literally: it gets a
        /// trailing space and "Pass " casing is corrected. It is then added on the same line only
        /// if it matches ReportTableRecoveryPassEnd, and on a new line otherwise. A found resource
        /// has its newlines turned into &lt;br&gt; and is always added on the same line.
        /// </summary>
        private void AddReportText(string str)
        {
            this.pReportMessages.Add(str);
            string trimmed = str;
            trimmed = trimmed.Trim();
            string resource = this._inst.Resource(str, str);
            if (string.Compare(resource, str) == 0)
            {
                if (!str.EndsWith(" "))
                {
                    str += " ";
                }
                if (str.StartsWith("Pass "))
                {
                    Recoverer.CorrectPassCasing(ref str);
                }
                if (string.Compare(trimmed, this.ReportTableRecoveryPassEnd, true) == 0)
                {
                    this.AddRightColText(str, false);
                }
                else
                {
                    this.AddRightColText(str, true);
                }
            }
            else
            {
                resource = resource.Replace("\n", "<br>");
                this.AddRightColText(resource, false);
            }
        }

        private void WriteFileErrorInfo(string message)
        {
            // The label comes from the RecoveryFailed resource, falling back to "Recovery
            // failed:". The message is HTML-encoded, so markup in it is shown as text.
            string section = this._inst.Resource("App/Resources/ui/Errors/RecoveryFailed", "Recovery failed:");
            string content = WebUtility.HtmlEncode(message);
            this.AppendTableSection(section, content);
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only during explicit disposal. The base class always gets the
            // call.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
