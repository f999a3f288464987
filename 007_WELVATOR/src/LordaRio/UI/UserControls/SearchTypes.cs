using System.Drawing;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The state of a search, as the search box shows it.
    /// </summary>
    public class SearchProperties
    {
        public enum SearchStatuses
        {
            Running,
            Completed,
            Cancelled
        }
    }

    /// <summary>
    /// Where the advanced search form opens (its size -1 keeps the form's own), whether it takes the focus, and what
    /// it is opened for (null: the mode of the search box).
    /// </summary>
    public class AdvancedSearchShowProps
    {
        public Point Location;
        public Size Size;
        public bool TakeFocus;
        public object Parameter;

        public AdvancedSearchShowProps(Point location, Size size, bool takeFocus, object parameter)
        {
            Location = location;
            Size = size;
            TakeFocus = takeFocus;
            Parameter = parameter;
        }
    }

    /// <summary>
    /// What the keyword and SQL search forms share: while set, the advanced search form stays open when the focus
    /// leaves the search box (it moves into the form or its suggestion list).
    /// </summary>
    public static class UGCommonSearchControl
    {
        public static bool PreventCloseOnLoseFocus { get; set; }
    }
}
