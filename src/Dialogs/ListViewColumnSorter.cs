using System;
using System.Windows.Forms;

namespace Welveno.Dialogs
{
    /// <summary>
    /// This class is used to sort columns on a list view control. Just make an instance
    /// of it, using as the only parameter the index of the column on which the sort has
    /// to be performed and assign it to the list
    /// </summary>
    public class ListViewColumnSorter : System.Collections.IComparer
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort = SortOrder.Descending;
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private System.Collections.CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new System.Collections.CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            int compareResult;
            ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem) x;
            // Any object that is not a ListViewItem throws here; the sorter is only for list view
            // items.
            listviewY = (ListViewItem) y;

            // Column 0 is compared as whole numbers so "10" sorts after "9"; text comparison would
            // put it first.
            if (ColumnToSort == 0)
            { //requesting number sort
                try
                {
                    // A parse failure in either cell logs the error and falls back to
                    // case-insensitive text comparison for that pair only.
                    long first = long.Parse(listviewX.SubItems[ColumnToSort].Text);
                    long second = long.Parse(listviewY.SubItems[ColumnToSort].Text);
                    compareResult = first.CompareTo(second);
                }
                catch (Exception e)
                {
                    SubmitError.LogError(e);
                    compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
                }
            }
            else if (ColumnToSort == 1)
            { //requesting date sort
                try
                {
                    // Column 1 is compared as dates, parsed with the current culture's formats;
                    // unparseable cells fall back to text comparison.
                    DateTime first = DateTime.Parse(listviewX.SubItems[ColumnToSort].Text);
                    DateTime second = DateTime.Parse(listviewY.SubItems[ColumnToSort].Text);
                    compareResult = first.CompareTo(second);
                }
                catch (Exception e)
                {
                    SubmitError.LogError(e);
                    compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
                }
            }
            else
            { //requesting alphabetic sort
                // Every column above 1 is compared as text, ignoring case.
                compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
            }

            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }


        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            // Changing the column does not re-sort; the list must be sorted again to apply it.
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            // None makes every pair compare equal, which leaves the order to the list's sort
            // routine.
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }
    }
}
