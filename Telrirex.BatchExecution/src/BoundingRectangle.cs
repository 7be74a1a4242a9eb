using System;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Describes a rectangular boundary of Excel cells.
    /// </summary>
    internal class BoundingRectangle
    {
        #region Properties

        /// <summary>
        /// Gets the left side of the rectangle in cell coordinates (lowest column number).
        /// </summary>
        public int Left { get; private set; } = int.MaxValue;

        /// <summary>
        /// Gets the top side of the rectangle in cell coordinates (lowest row  number).
        /// </summary>
        public int Top { get; private set; } = int.MaxValue;

        /// <summary>
        /// Gets the right side of the rectangle in cell coordinates (highest column number).
        /// </summary>
        public int Right { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the bottom of the rectangle in cell coordinates (highest row number).
        /// </summary>
        public int Bottom { get; private set; } = int.MinValue;

        #endregion // Properties

        /// <summary>
        /// Enlarges the rectangle to fit the specified cell.
        /// </summary>
        public void Enlarge(int row, int column)
        {
            // Left and Top start at int.MaxValue and Right and Bottom at int.MinValue, so the
            // first call sets all four to that cell. Until then the rectangle is empty and Left >
            // Right.
            Left = Math.Min(Left, column);
            Right = Math.Max(Right, column);
            Top = Math.Min(Top, row);
            Bottom = Math.Max(Bottom, row);
        }

        #region Object interface

        /// <summary>
        /// Two empty rectangles compare equal because both still hold the sentinel values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            BoundingRectangle other = (BoundingRectangle)obj;
            if (Left != other.Left)
                return false;
            if (Right != other.Right)
                return false;
            if (Top != other.Top)
                return false;
            return Bottom == other.Bottom;
        }

        public override int GetHashCode()
        {
            // The sum can overflow; unchecked integer addition just wraps, so this is still a
            // valid hash. Example: an empty rectangle gives MaxValue + MaxValue + MinValue +
            // MinValue, which wraps to -2.
            return Left + Right + Top + Bottom;
        }

        #endregion // Object interface
    }
}
