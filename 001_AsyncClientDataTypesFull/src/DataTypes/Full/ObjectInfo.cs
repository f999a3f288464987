namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Description of a node or item as the engine sends it. It is itself the object's ObjId; obj_id and base_id name it as such.
    /// </summary>
    public class ObjectInfo : ObjId
    {
        public ObjId obj_id
        {
            get { return this; }
            set
            {
                Id = value.Id;
                SubId = value.SubId;
                RootId = value.RootId;
                Type = value.Type;
                Parent = value.Parent;
            }
        }

        public BaseId base_id
        {
            get { return this; }
        }
    }
}
