using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telrirex.Framework.Forms
{
    /// <summary>
    /// Orders list view items by the text of the sub-item at SortColumn, ignoring case. Descending
    /// reverses the result, and None makes every pair compare equal.
    /// </summary>
    internal class ListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }
        public SortOrder SortOrder { get; set; }
        public ListViewColumnSorter()
        {
            SortColumn = 0;
            SortOrder = SortOrder.None;
        }

        public int Compare(object x, object y)
        {
            var itemX = x as ListViewItem;
            var itemY = y as ListViewItem;

            // Objects that are not ListViewItems give null text, which the case-insensitive
            // comparer orders before any string.
            string textX = itemX?.SubItems[SortColumn].Text;
            string textY = itemY?.SubItems[SortColumn].Text;

            var result = CaseInsensitiveComparer.Default.Compare(textX, textY);
            switch (SortOrder)
            {
                case SortOrder.Ascending:
                    return result;
                case SortOrder.Descending:
                    return (-result);
                default:
                    return 0;
            }
        }
    }
}
