/*
 * A grid column whose new cells are cloned from a lookup button cell template.
 */
using System.Windows.Forms;

namespace Telrirex.Framework.Forms
{
    internal class DataGridViewLookupButtonColumn : DataGridViewButtonColumn
    {
        public DataGridViewLookupButtonColumn()
            : base()
        {
            this.CellTemplate = new DataGridViewLookupButtonCell();
        }
    }
}
