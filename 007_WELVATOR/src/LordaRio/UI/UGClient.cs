/*
 * Connects a recovery engine to the program's controller by overriding every EngineClient callback
 * and passing the call on unchanged to the matching UGController method. The controller's
 * QueryState is handed back to the engine as the answer. The client keeps no state of its own, so
 * all handling and any thread switching belong to the controller.
 */
using AsyncClient;
using AsyncClient.DataTypes.Full;
using AsyncClient.Interfaces.DataTypes;
using AsyncClient.SearchSystem;

namespace LordaRio.UI
{
    /// <summary>
    /// The program's client of a recovery engine dll: every answer of the engine goes to the controller.
    /// </summary>
    public class UGClient : EngineClient
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor. Every callback uses it, so it must not be null.
        /// </summary>
        private readonly UGController _controller;

        #endregion

        /// <summary>
        /// The dll name goes to EngineClient, which loads that engine. The controller can be any
        /// UGController that handles these callbacks.
        /// </summary>
        public UGClient(UGController controller, string dllName) : base(dllName)
        {
            _controller = controller;
        }

        #region Callbacks

        /// <summary>
        /// Each override only forwards its arguments, so the controller's reply decides how the
        /// engine goes on with that query.
        /// </summary>
        protected override QueryState OnGotNotify(Notify data)
        {
            return _controller.OnGotNotify(data);
        }

        protected override QueryState OnShowFormGot(UserForm form)
        {
            return _controller.OnShowFormGot(form);
        }

        protected override QueryState OnGotParams(ParamList paramList)
        {
            return _controller.OnGotParams(paramList);
        }

        protected override QueryState OnGotTreeRoot(NodeInfo node)
        {
            return _controller.OnGotTreeRoot(node);
        }

        protected override QueryState OnGotNode(NodeInfo node)
        {
            return _controller.OnGotNode(node);
        }

        protected override QueryState OnGotSubCnt(ObjId id, int count)
        {
            return _controller.OnGotSubCnt(id, count);
        }

        protected override QueryState OnGotItemsCnt(ObjId id, int count)
        {
            return _controller.OnGotItemsCnt(id, count);
        }

        protected override QueryState OnGotItem(ItemInfo item)
        {
            return _controller.OnGotItem(item);
        }

        protected override QueryState OnReadItems(ObjId id)
        {
            return _controller.OnReadItems(id);
        }

        protected override QueryState OnGotDataPreview(ObjId id, DataInfo data, bool isNode)
        {
            return _controller.OnGotDataPreview(id, data, isNode);
        }

        protected override QueryState OnGotSearchItem(ItemInfo item)
        {
            return _controller.OnGotSearchItem(item);
        }

        protected override QueryState OnStartedSearch(Searcher searcher)
        {
            return _controller.OnStartedSearch(searcher);
        }

        /// <summary>
        /// The index progress values pass through unchanged: the remaining count, total, indexed
        /// count, status text and full-index flag.
        /// </summary>
        protected override QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            return _controller.OnChangedIndex(indexLeft, total, indexed, text, isFull);
        }

        protected override QueryState OnGotSqlSearchResult(SqlSearchRequest request, NodeInfo result)
        {
            return _controller.OnGotSqlSearchResult(request, result);
        }

        /// <summary>
        /// This callback carries no data, so the controller works out the end of the recovery from
        /// its own state.
        /// </summary>
        protected override QueryState OnRecoverFinished()
        {
            return _controller.OnRecoverFinished();
        }

        protected override QueryState OnGotCreationScript(ObjId id, string script)
        {
            return _controller.OnGotCreationScript(id, script);
        }

        protected override QueryState OnGotInjectionData(InjectionData injectionInfo)
        {
            return _controller.OnGotInjectionData(injectionInfo);
        }

        protected override QueryState OnGotItemXmlData(ObjId id, DataInfo data)
        {
            return _controller.OnGotItemXmlData(id, data);
        }

        #endregion
    }
}
