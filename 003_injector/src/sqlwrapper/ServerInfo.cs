using System;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;


namespace injector.sqlwrapper
{
    public class ServerInfo
    {
        public UInt64 Id { get; set; }
        public string Name { get; set; }     // Server name
        public string Schema { get; set; }
        public ObjectTypes Type { get; set; }
        public IconID IconId { get; set; }
        public ListMode ListMode { get; set; }
        public SubView CountType { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ObjInfo
    {
        public UInt64 Id { get; set; }
        public ObjId ParentUIObj { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public ObjectTypes Type { get; set; }
        public ItemLoadInfo LoadInfo { get; set; }
    }

    public class ItemLoadInfo
    {
        public int TotalCnt { get; set; }
        public int CurrentCnt { get; set; }
    }

    public class ObjectName
    {
        public  ObjectName(string fullName)
        {
            // Splits "[schema].[name]" on the "].[" separator. Any other shape, such as
            // "dbo.Table" or three parts, leaves Name and Schema null.
            string[] names = fullName.Split(new string[] { "].[" }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 2)
            {
                // The outer brackets are cut off and a doubled "]]" inside is turned back into "]".
                // For "[dbo].[Orders]" this gives Schema "dbo" and Name "Orders".
                Name = names[1].Remove(names[1].Length - 1).Replace("]]", "]");
                Schema = names[0].Substring(1).Replace("]]", "]");

            }          
        }

        /// <summary>
        /// Both arguments must be non-null. Doubled "]]" is turned back into a single "]" so that
        /// Name and Schema hold the plain identifier.
        /// </summary>
        public ObjectName(string schemaName, string objectName)
        {
            Name = objectName.Replace("]]", "]");
            Schema = schemaName.Replace("]]", "]");
        }

        // A object name
        public string Name { get; set; }
        /// <summary>
        /// Doubles single quotes so the name can go inside a SQL string literal, e.g. O'Neil
        /// becomes O''Neil. It throws if Name is null.
        /// </summary>
        public string QuotedName { get { return this.Name.Replace("'", "''"); } }
        public string QuotedSchema { get { return this.Schema.Replace("'", "''"); } }
        public string QuotedFullName { get { return QuotedSchema + "." + QuotedName; } }

        // A object schema
        public string Schema { get; set; }

        // Get full object name
        public string FullName { get { return Schema + "." + Name; } }        

        // Get full object name for SQL, a "]" in it doubled
        public string FullNameSQL { get { return "[" + Schema.Replace("]", "]]") + "].[" + Name.Replace("]", "]]") + "]"; } }

        // Return as single string object name
        public override string ToString() { return Name; }
    
    }

}
