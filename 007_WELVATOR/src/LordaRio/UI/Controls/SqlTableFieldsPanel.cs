/*
 * Shows one checkable SqlTableField row per TableId passed in, and reports whether the row for a
 * foreign key's target table is checked. TableIsChecked searches the rows that LoadFieldsInherited
 * added to ControlsList.
 */
using System;
using System.Collections.Generic;
using LordaRio.UI.UserControls.SearchEngine;

namespace LordaRio.UI.Controls
{
    public class SqlTableFieldsPanel : DynamicallyControlsPanel
    {
        public class TableId
        {
            public ulong Id;
            public string Name;

            public List<List<SqlSearchController.RefKeyField>> FieldsNames =
                new List<List<SqlSearchController.RefKeyField>>();


            public TableId(ulong id, string name)
            {
                Id = id;
                Name = name;
            }

            /// <summary>
            /// Equal only when both Id and Name match; null or any other type gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                TableId aOther = obj as TableId;
                if (aOther != null && aOther.Id == Id && aOther.Name == Name)
                    return true;

                return false;
            }
        }

        public List<TableId> Fields;

        public override void LoadFieldsInherited(List<object> fields,
            EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            // Every item must be a TableId or the cast throws; Fields is replaced on each load.
            Fields = fields.ConvertAll(new Converter<object, TableId>((obj => (TableId)obj)));

            for (int i = 0; i < Fields.Count; i++)
            {
                UserControls.SqlTableField aTableField = new UserControls.SqlTableField(Fields[i]);
                aTableField.Index = i;
                aTableField.CheckChanged += checkChanged;
                ControlsList.Add(aTableField);
                Controls.Add(aTableField);
            }
        }

        public override int GetFieldHeight()
        {
            // Row height is read from a throwaway row built around an empty TableId, so no loaded
            // data is needed.
            UserControls.SqlTableField aTableField = new UserControls.SqlTableField(new TableId(0, ""));
            return aTableField.Height;
        }

        public bool TableIsChecked(SqlSearchController.ForeignKey fKey)
        {
            foreach (UserControls.SqlTableField aTableField in ControlsList)
            {
                // Rows are matched by Id alone; the first match decides, and no match yields
                // false.
                if (aTableField.Table.Id == fKey.TableId)
                {
                    return aTableField.IsChecked();
                }
            }
            return false;
        }
    }
}
