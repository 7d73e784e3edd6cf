using System;
using System.Collections;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Implements the manual sorting of items by columns.
    /// </summary>
    public class ListViewSorter : System.Collections.IComparer
    {
        int Column = 0;
        int  LastColumn = 0;

        /// <summary>
        /// Compares the items by the text of the selected column.
        /// </summary>
        public int Compare(object o1, object o2)
        {
            // Anything that is not a ListViewItem compares as equal to everything.
            if (!(o1 is ListViewItem))
                return(0);
            if (!(o2 is ListViewItem))
                return(0);

            // o2 is read into lvi1 and o1 into lvi2, so in the ascending branch str2 holds o1's
            // text and items come out in ascending order.
            ListViewItem lvi1 = (ListViewItem)o2;
            string str1 = lvi1.SubItems[ByColumn].Text;
            ListViewItem lvi2 = (ListViewItem)o1;
            string str2 = lvi2.SubItems[ByColumn].Text;

            int result;
            // The direction comes from the owning ListView's Sorting; both Descending and None
            // take the reversed branch.
            if (lvi1.ListView.Sorting == SortOrder.Ascending)
                result = String.Compare(str2, str1);
            else
                result = String.Compare(str1, str2);

            // Overwritten on every comparison with the column in use.
            LastSort = ByColumn;

            return(result);
        }

        /// <summary>
        /// Gets or stes the number of column to which to apply the sorting
        /// operation (Defaults to '0').
        /// </summary>
        public int ByColumn
        {
            set{
                Column = value;
            }
            get{
                return Column;
            }
        }

        /// <summary>
        /// Gets or sets last sorting.
        /// </summary>
        public int LastSort
        {
            set{
                LastColumn = value;
            }
            get{
                return LastColumn;
            }
        }
    }
}
