/*
 * Pairs a field name with the text to search for in that field.
 */
namespace AsyncClient.SearchSystem
{
    public class FindField
    {
        public string FieldName;
        public string FindString;
    }
}
