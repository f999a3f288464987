using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using injector.sqlwrapper;
using WELVATOR;

namespace LordaRio.UI
{
    /// <summary>
    /// The export of an MDF's tables into a SQL Server database or schema: for each table the engine gives its creation
    /// script, which makes the table there, then its rows in portions, which are inserted. A refused statement is told in
    /// the notification panel and the next table follows; the end tells what was exported.
    /// </summary>
    public class SqlInjectionController
    {
        #region Fields

        private readonly UGController _controller;
        private readonly Queue<NodeInfo> _tables = new Queue<NodeInfo>();
        private ObjId _destination;
        private NodeInfo _table;
        private NodeInfo _created;
        private ObjId _createdIn;
        private int _total;
        private int _exportedTables;
        private int _exportedRows;

        #endregion

        public SqlInjectionController(UGController controller)
        {
            _controller = controller;
            _controller.CreationScriptGot += OnCreationScriptGot;
            _controller.InjectionDataGot += OnInjectionDataGot;
        }

        /// <summary>
        /// Exports the tables of the opened file into the destination node (a database or schema of a SQL Server).
        /// </summary>
        public void StartInjection(List<NodeInfo> tables, ObjId destination)
        {
            _destination = destination;
            _tables.Clear();
            tables.ForEach(_tables.Enqueue);
            _total = tables.Count;
            _exportedTables = 0;
            _exportedRows = 0;
            _createdIn = null;
            _controller.IsInjection = true;
            _controller.CurrentState = State.ST_SAVING;
            _controller.Notify(UGCommand.EnableExportMode, true);
            // The progress dialog shows no read speed here, and the time elapsed as a save shows it.
            _controller.Notify(UGCommand.SetInitializingStatus);
            _controller.StartTimer();
            NextTable();
        }

        private void NextTable()
        {
            _created = null;
            if (_tables.Count == 0)
            {
                EndInjection();
                return;
            }
            _table = _tables.Dequeue();
            _controller.SetStatus(StatusMessagePriority.MP_RECOVER, string.Format(ProductManager.ReadResource("App/Strings/SqlStrings/ExportingTable"), _table.Name),
                                  _total - _tables.Count - 1, _total, true);
            _controller.Client.GetCreationScript(_table.Description.obj_id);
        }

        private QueryState OnCreationScriptGot(ObjId id, string script)
        {
            if (_table == null || id.Id != _table.Description.Id)
            {
                return QueryState.GQST_STUB;
            }
            try
            {
                _created = _controller.SqlWrapper.CreateTable(_destination, script);
                _controller.Client.GetInjectionData(id);
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
            return QueryState.GQST_STUB;
        }

        /// <summary>
        /// A portion of the rows of the table being exported; the last one moves on to the next table.
        /// </summary>
        private QueryState OnInjectionDataGot(InjectionData data)
        {
            if (_created == null || data.Id.Id != _table.Description.Id)
            {
                return QueryState.GQST_STUB;
            }
            try
            {
                _exportedRows += _controller.SqlWrapper.InsertRows(_created.Description.obj_id, SQLWrapper.ToTableInfo(data));
                if (data.IsLast)
                {
                    _exportedTables++;
                    _createdIn = _created.Description.Parent;
                    NextTable();
                }
            }
            catch (Exception ex)
            {
                Failed(ex);
            }
            return QueryState.GQST_STUB;
        }

        private void Failed(Exception ex)
        {
            _controller.Log(LogType.Error, "[SqlInjectionController]" + _table.Name + ": " + ex.Message + " " + ex.StackTrace);
            _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error,
                string.Format(ProductManager.ReadResource("App/Strings/SqlStrings/ExportTableError"), _table.Name, ex.Message)));
            NextTable();
        }

        /// <summary>
        /// The end report, and the destination read again to show the new tables.
        /// </summary>
        private void EndInjection()
        {
            _table = null;
            _controller.StopTimer();
            _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Information,
                string.Format(ProductManager.ReadResource("App/Strings/SqlStrings/ExportResults"), _exportedTables, _exportedRows)));
            _controller.SetStatus(StatusMessagePriority.MP_RECOVER, Resources.UGStatusBar.ReadyText, -1, -1, true);
            _controller.CurrentState = State.ST_NONE;
            _controller.IsInjection = false;
            _controller.Notify(UGCommand.EnableExportMode, false);
            _controller.GetSubLayer(_destination, ObjectSourcesTypes.DrSqlSearch);
            if (_createdIn != null && _createdIn.Id != _destination.Id)
            {
                _controller.GetSubLayer(_createdIn, ObjectSourcesTypes.DrSqlSearch);
            }
        }
    }
}
