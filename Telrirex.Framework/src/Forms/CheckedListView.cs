/*
 * Shows a details-mode list view with item check boxes and paints its column headers itself. Each
 * header gets a check box glyph in the state held by HeaderCheckBoxState, followed by the column
 * caption, while rows and sub-items keep the stock drawing.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace Telrirex.Framework.Forms
{
    public class CheckedListView : ListView
    {
        private CheckBoxState myHeaderCheckBoxState;
        public CheckBoxState HeaderCheckBoxState
        {
            get { return myHeaderCheckBoxState; }
            // Invalidate(true) forces a repaint, so the new glyph state shows without waiting for
            // some other paint.
            set { myHeaderCheckBoxState = value; Invalidate(true); }
        }

        public CheckedListView()
        {
            // OwnerDraw is what routes header painting through OnDrawColumnHeader; the item and
            // sub-item overrides hand drawing back to the default.
            OwnerDraw = true;
            View = View.Details;
            HeaderStyle = ColumnHeaderStyle.Clickable;
            CheckBoxes = true;
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawBackground();

            // draw check box
            var checkboxSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.CheckedNormal);
            var captionSize = e.Graphics.MeasureString(Columns[e.ColumnIndex].Text, e.Font).ToSize();
            // The glyph sits at (3,3) within the header's bounds and the caption starts 6 px past the glyph's width.
            CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(e.Bounds.X + 3, e.Bounds.Y + 3), new Rectangle(e.Bounds.X + checkboxSize.Width + 6, e.Bounds.Y + 3, captionSize.Width, captionSize.Height), Columns[e.ColumnIndex].Text, e.Font, false, HeaderCheckBoxState);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawSubItem(e);
        }
    }
}
