using System.Drawing;
using System.Windows.Forms;

//----------------------------------------------------------------------//
// TextBoxMessage.cs
//
//  Holds the accumulating message string to be used with the Text Box 
//  messaging mechanism in notification.cs.
//
//----------------------------------------------------------------------//
namespace LordaRio.UI.Common
{
    /// <summary>
    /// One typed, coloured message for the text box; fields are public and carry no defaults beyond
    /// their types.
    /// </summary>
    public class TextBoxMessage
    {
        public string Message;
        public Color Color;
        public NotificationMessage.MessageTypes Type;
    }
}
