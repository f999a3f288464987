namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// One line of an operation report: a caption, its resource path and a count. Description and Number name the
    /// same values as description and number.
    /// </summary>
    public class ReportRow
    {
        public string description;
        public uint number;
        public string xmlPath;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public uint Number
        {
            get { return number; }
            set { number = value; }
        }
    }
}
