/*
 * Customises tool strip painting for the breadcrumb trail. On split buttons that are not selected,
 * it first paints a small patch of the button's back colour in the drop-down area, then draws a
 * black right-pointing triangle there. Tool strip borders are not drawn at all.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Telrirex.Framework.Forms
{
    internal class BreadCrumbButtonRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderSplitButtonBackground(e);
            // Draw the right facing triangle
            var item = e.Item as ToolStripSplitButton;
            // Selected buttons keep the base renderer's drawing untouched.
            if (item != null && !item.Selected)
            {
                var g = e.Graphics;
                var bounds = item.DropDownButtonBounds;

                // Calculate the position of the triangle
                var arrowLocation = new Point(bounds.Left + bounds.Width/2, bounds.Top + bounds.Height/2);
                // Centre of the drop-down area. For example, bounds Left 100, Width 11, Top 0 and
                // Height 22 give (105, 11). The patch then covers (103,10), (108,10), (105,13),
                // and the black triangle below spans (103,8), (103,14), (106,11).
                var backPointsArray = new[]
                {
                    new Point(arrowLocation.X - 2, arrowLocation.Y - 1),
                    new Point(arrowLocation.X + 3, arrowLocation.Y - 1),
                    new Point(arrowLocation.X, arrowLocation.Y + 2)
                };

                // Fill in the background behind the triangle
                using (Brush backBrush = new SolidBrush(item.BackColor))
                {
                    g.FillPolygon(backBrush, backPointsArray);
                }

                var pointsArray = new[]
                {
                    new Point(arrowLocation.X - 2, arrowLocation.Y - 3),
                    new Point(arrowLocation.X - 2, arrowLocation.Y + 3),
                    new Point(arrowLocation.X + 1, arrowLocation.Y),
                };

                using (Brush triangleBrush = new SolidBrush(Color.Black))
                {
                    g.FillPolygon(triangleBrush, pointsArray);
                }
            }
        }

        /// <summary>
        /// Left empty so that no border line is drawn around strips using this renderer.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Override the tool strip border drawing
        }
    }
}
