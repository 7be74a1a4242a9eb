/*
 * Paints a grid button cell that carries a lookup image and can be shown as disabled. When Enabled
 * is true the stock button painting runs. When it is false the cell fills its own background and
 * border, then draws a disabled push button inset by the border widths. In both cases the lookup
 * image is drawn last, centred over the cell, in colour or greyed to match.
 */
using System;
using System.Drawing;
using Telrirex.Framework.Resources;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Telrirex.Framework.Forms
{
    internal class DataGridViewLookupButtonCell : DataGridViewButtonCell
    {

        public bool Enabled { get; set; }

        public DataGridViewLookupButtonCell()
            : base()
        {
            this.Enabled = true;

        }

        /// <summary>
        /// base.Clone builds a fresh cell whose constructor sets Enabled to true, so the flag is
        /// copied here or every cloned cell would come out enabled.
        /// </summary>
        public override object Clone()
        {
            DataGridViewLookupButtonCell dataGridViewCell = (DataGridViewLookupButtonCell)base.Clone();
            dataGridViewCell.Enabled = this.Enabled;

            return dataGridViewCell;
        }

        protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex,
                                               DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
                                               DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                               DataGridViewPaintParts paintParts)
        {
            if (!this.Enabled)
            {
                // Background and border follow the requested paint parts, but the disabled button
                // itself is drawn whatever parts were asked for.
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    using (SolidBrush cellBackground = new SolidBrush(cellStyle.BackColor))
                    {
                        graphics.FillRectangle(cellBackground, cellBounds);
                    }
                }
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }

                DrawDisabledButton(graphics, cellBounds, advancedBorderStyle);
            }
            else
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }

            // Runs after either branch so the image sits on top of the button face.
            DrawLookupImage(cellBounds, graphics);
        }

        private void DrawDisabledButton(System.Drawing.Graphics graphics, System.Drawing.Rectangle buttonArea, DataGridViewAdvancedBorderStyle advancedBorderStyle)
        {
            // Shifts the area past the left and top borders and trims it by the values
            // BorderWidths reports in Width and Height, so the button face stays inside the cell
            // border.
            Rectangle borderWidths = BorderWidths(advancedBorderStyle);
            // Adjust button rectangle for spacing.
            buttonArea.X += borderWidths.X;
            buttonArea.Y += borderWidths.Y;
            buttonArea.Height -= borderWidths.Height;
            buttonArea.Width -= borderWidths.Width;

            // Draw a disabled button in the cell for the button portion.
            ButtonRenderer.DrawButton(graphics, buttonArea, PushButtonState.Disabled);
      
        }

        private void DrawLookupImage(Rectangle cellBounds, Graphics graphics)
        {
            Image lookupImage = FrameworkResources.LookupImage;

            // Centres the image. For a cell 100 px wide and an image 16 px wide, x is
            // cellBounds.Left + 42; integer division drops any odd pixel.
            var x = cellBounds.Left + ((cellBounds.Width - lookupImage.Width) / 2);
            var y = cellBounds.Top + ((cellBounds.Height - (int)Math.Ceiling((double)lookupImage.Height)) / 2);

            if (Enabled)
            {
                graphics.DrawImage(lookupImage, x, y);
            }
            else
            {
                ControlPaint.DrawImageDisabled(graphics, lookupImage, x, y, Color.Transparent);
            }            
        }


    }
}
