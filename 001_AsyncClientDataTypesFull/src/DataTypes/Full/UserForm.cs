using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// A dialog defined by the engine. FormRole: 0 information, 1 error, 2 warning.
    /// A button's Cmd goes back to the engine (SendFormCommand), its CmdGui is run by the program.
    /// </summary>
    public class UserForm
    {
        public List<Control> Controls = new List<Control>();
        public int FormRole;
        public int IdDialog;
        public string StringParam;
    }

    public class Control
    {
        public ControlType Type;
        public string Text;
        public bool DefaultButton;
        public int Cmd;
        public GuiCommand CmdGui;
        public TableEx Table;
    }

    public class TableEx
    {
        public List<List<SimpleField>> Rows = new List<List<SimpleField>>();
        public int SelectedRow;
    }
}
