namespace AsyncClient.DataTypes.Enums
{
    public enum ViewMode
    {
        HTM,
        _Message
    }

    /// <summary>
    /// Where a node comes from: the opened file (Main, also the default 0), a search or a live server.
    /// </summary>
    public enum ObjectSourcesTypes
    {
        Main,
        Default,
        DrSqlSearch,
        ExDbAtt
    }

    /// <summary>
    /// CtrlTypeLabel and CtrlTypeButton are the older names of Label and Button.
    /// </summary>
    public enum ControlType
    {
        Label,
        CtrlTypeLabel = Label,
        Button,
        CtrlTypeButton = Button,
        Table
    }

    /// <summary>
    /// What count a tree node shows beside its name: none, its items, or its sub-nodes.
    /// </summary>
    public enum SubView
    {
        NoSubs,
        OnlyCounts,
        Recursively
    }

    /// <summary>
    /// Icon of a node; the value is the node's index in the engine's icon list.
    /// </summary>
    public enum IconID
    {
        _NO_ICON = -1,
        Calendar = 2,
        Contact = 5,
        Database = 6,
        Folder = 7,
        Journal = 8,
        Mailbox = 9,
        StickyNote = 11,
        Task = 13,
        Table = 14
    }

    public enum GuiCommand
    {
        gui_NONE,
        gui_CONTINUE,
        gui_GIVE_UP,
        gui_CANCEL,
        gui_RECOVER,
        gui_OK,
        gui_STOP_OPERATION,
        gui_CLOSE_FORM,
        gui_OPEN_OLR
    }

    /// <summary>
    /// Dates of items are shown in UTC or in local time.
    /// </summary>
    public enum TimeZones
    {
        Utc,
        Local
    }

    /// <summary>
    /// Kind of a node of a live destination (SQL Server: server, database, schema, table).
    /// </summary>
    public enum ObjectTypes
    {
        Server,
        Database,
        Schema,
        Table
    }

    public enum ListMode
    {
    }
}
