/*
 * Value type pairing an ObjectInfo description with a boolean checked flag.
 */
namespace AsyncClient.DataTypes.Full
{
    public struct NodeInfoStruct
    {
        public ObjectInfo Description;
        public bool Checked;
    }
}
