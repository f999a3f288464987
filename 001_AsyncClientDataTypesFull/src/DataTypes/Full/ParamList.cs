using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Parameters the engine reports about the opened file, such as "version" (the Exchange version of a database).
    /// </summary>
    public class ParamList
    {
        public List<InitParam> Params = new List<InitParam>();
    }

    public class InitParam
    {
        public string Key;
        public string Value;
    }
}
