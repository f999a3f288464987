using System.Text.RegularExpressions;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI
{
    /// <summary>
    /// Text helpers of the data browser's windows.
    /// </summary>
    public static class Utils
    {
        #region Fields

        private static readonly Regex _resourceToken = new Regex("@@(.*?)@@");
        private static readonly Regex _htmlTag = new Regex("<[^>]+>");

        #endregion

        /// <summary>
        /// Replaces each "@@path|argument@@" of the engine's text by the product's text at App/Strings/path, formatted
        /// with the arguments; a missing text leaves the path. Without html the markup is taken out, for a console
        /// or a plain label.
        /// </summary>
        public static string ParseString(string text, bool escapeHtml, bool html)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            string result = _resourceToken.Replace(text, token =>
            {
                string[] parts = token.Groups[1].Value.Split('|');
                string value = ProductManager.ReadResourceDefault("App/Strings/" + parts[0], parts[0]);
                return parts.Length > 1 ? string.Format(value, parts[1].Split(';')) : value;
            });
            if (escapeHtml)
            {
                result = System.Net.WebUtility.HtmlEncode(result);
            }
            else if (!html)
            {
                result = System.Net.WebUtility.HtmlDecode(_htmlTag.Replace(result, string.Empty));
            }
            return result;
        }

        /// <summary>
        /// Pastes the clipboard's text without its formatting.
        /// </summary>
        public static void PastePlainText(RichTextBox textBox)
        {
            if (Clipboard.ContainsText())
            {
                textBox.SelectedText = Clipboard.GetText(TextDataFormat.UnicodeText).Replace("\r\n", "\n");
            }
        }
    }
}
