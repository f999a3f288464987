using System;
using System.Linq;
using System.Windows.Forms;
using LordaRio.UI.Controls;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// A row of the related tables: a table whose foreign key refers to the searched table, to be searched too.
    /// </summary>
    public class SqlTableField : UserControl
    {
        private readonly CheckBox _check = new CheckBox { Dock = DockStyle.Fill, AutoEllipsis = true };

        public SqlTableField(SqlTableFieldsPanel.TableId table)
        {
            Table = table;
            // The table's name and its referencing columns.
            _check.Text = table.Name + (table.FieldsNames.Count == 0 ? string.Empty
                : " (" + string.Join(", ", table.FieldsNames.Select(key => string.Join(", ", key.Select(f => f.Column)))) + ")");
            _check.CheckedChanged += (sender, e) =>
            {
                if (CheckChanged != null)
                {
                    CheckChanged(this, e);
                }
            };
            Controls.Add(_check);
            Height = 22;
        }

        public event EventHandler CheckChanged;

        public int Index { get; set; }

        public SqlTableFieldsPanel.TableId Table { get; private set; }

        public bool IsChecked()
        {
            return _check.Checked;
        }
    }
}
