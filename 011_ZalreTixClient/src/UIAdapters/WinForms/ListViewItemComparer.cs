using System;
using System.Collections;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class ListViewItemComparer : IComparer
    {
        readonly int col;
        readonly SortOrder order;
        bool kc;
        public bool SortApplied
        {
            get { return kc; }
            private set { kc = value; }
        }

        public ListViewItemComparer()
        {
            this.SortApplied = false;
            col = 0;
            order = SortOrder.Ascending;
        }
        public ListViewItemComparer(int column, SortOrder order)
        {
            this.SortApplied = false;
            col = column;
            this.order = order;
        }
        public static int CompareValues(ListViewItem item1, ListViewItem item2, int column)
        {
            // Items in different named groups compare as equal. The list view sorts within each
            // group, so cross-group order has no meaning; this also keeps IsOrdered from failing
            // at a group boundary.
            if (item2.Group != null && item1.Group != null && item2.Group.Name != item1.Group.Name)
                return 0;

            object objectX = item1.SubItems[column].Tag;
            object objectY = item2.SubItems[column].Tag;

            int val;
            // A sub item's Tag holds the raw column value set by UpdateData. When both tags are
            // IComparable they decide the order, so sizes and dates sort by value rather than by
            // text. For example, 9 sorts before 10, where the text "10" would sort before "9".
            if (objectX is IComparable && objectY is IComparable)
                val = ((IComparable)objectX).CompareTo(objectY);
            else
                val = string.Compare(item1.SubItems[column].Text, item2.SubItems[column].Text);
            return val;
        }
        // Implements IComparer.Compare
        public int Compare(object x, object y)
        {
            int val = ListViewItemComparer.CompareValues((ListViewItem)x, (ListViewItem)y, col);

            // Determine if this comparison was used in a sorting operation 
            if (this.order == SortOrder.Descending) val *= -1;
            // SortApplied records only whether the most recent comparison found a difference.
            this.SortApplied = !(val == 0);
            return val;
        }
    }
}
