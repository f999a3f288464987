using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// A panel of rows made at run time, one per field, each under the one before.
    /// </summary>
    public class DynamicallyControlsPanel : Panel
    {
        protected readonly List<Control> ControlsList = new List<Control>();

        public DynamicallyControlsPanel()
        {
            AutoScroll = true;
        }

        /// <summary>
        /// Replaces the rows with the rows of the fields.
        /// </summary>
        public void LoadFields(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            foreach (Control row in ControlsList)
            {
                Controls.Remove(row);
                row.Dispose();
            }
            ControlsList.Clear();
            LoadFieldsInherited(fields, valueChanged, checkChanged, conditionChanged);
            int height = GetFieldHeight();
            for (int i = 0; i < ControlsList.Count; i++)
            {
                ControlsList[i].SetBounds(0, i * height, ClientSize.Width, height);
                ControlsList[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            }
        }

        public virtual void LoadFieldsInherited(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
        }

        public virtual int GetFieldHeight()
        {
            return 0;
        }
    }
}
