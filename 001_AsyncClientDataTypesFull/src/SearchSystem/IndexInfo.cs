namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// The last index progress the engine reported: items to index in all, items indexed, tasks left, and its text.
    /// </summary>
    public class IndexInfo
    {
        public ulong Total;
        public ulong Indexed;
        public int Left;
        public string Text;
    }
}
