using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// Runs a keyword search in the opened file and hands out its hits one by one.
    /// </summary>
    public class Searcher
    {
        #region Fields

        private readonly EngineClient _client;
        private List<ObjectInfo> _hits = new List<ObjectInfo>();
        private int _next;

        #endregion

        public Searcher(EngineClient client)
        {
            _client = client;
        }

        public void DoSearch(FindQuery query)
        {
            _hits = _client.Search(query);
            _next = 0;
        }

        public bool GetNextSearchValue(ref ObjectInfo info)
        {
            if (_next >= _hits.Count)
            {
                return false;
            }
            info = _hits[_next++];
            return true;
        }
    }
}
