/*
 * Creates a hidden panel that copies a source panel's parent, border, docking, anchoring, position
 * and sizes, so that a wizard page can occupy the same spot.
 */
using System.Windows.Forms;

namespace belrara
{
    class WizardContainer
    {
        Panel m_Panel;
        public Panel Container
        {
            get
            {
                return m_Panel;
            }
            set
            {
                m_Panel = value;
            }
        }
        /// <summary>
        /// A null source returns false and leaves the current panel unchanged. Otherwise the
        /// previous panel reference is replaced.
        /// </summary>
        public bool CreatePanelFrom(Panel pSource)
        {
            if (pSource == null)
                return false;
            m_Panel = new Panel();
            m_Panel.Parent = pSource.Parent;
            m_Panel.BorderStyle = pSource.BorderStyle;
            m_Panel.Dock = pSource.Dock;
            m_Panel.Anchor = pSource.Anchor;
            // Left hidden so the caller decides when the page appears; BringToFront only sets its
            // z-order among the parent's controls.
            m_Panel.Visible = false;
            m_Panel.Location = pSource.Location;
            m_Panel.Size = pSource.Size;
            m_Panel.MinimumSize = pSource.MinimumSize;
            m_Panel.BringToFront();
            return true;
        }
    }
}
