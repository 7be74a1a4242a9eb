/*
 * Tracks the smallest rectangle enclosing every cell passed to Enlarge; StaticCellDictionary keeps
 * one per sheet.
 */
using System;

namespace Telrirex.BatchExecution
{
  internal class BoundingRectangle
  {
    /// <summary>
    /// The edges start inverted, with Left and Top at MaxValue and Right and Bottom at MinValue, so
    /// the first Enlarge sets all four to that cell.
    /// </summary>
    public int Left { get; private set; } = Int32.MaxValue;

    public int Top { get; private set; } = Int32.MaxValue;

    public int Right { get; private set; } = Int32.MinValue;

    public int Bottom { get; private set; } = Int32.MinValue;

    public void Enlarge(int row, int column)
    {
      // Columns move Left and Right, and rows move Top and Bottom: Enlarge(3,5) then Enlarge(1,7)
      // gives Left 5, Right 7, Top 1, Bottom 3.
      Left = Math.Min(Left, column);
      Right = Math.Max(Right, column);
      Top = Math.Min(Top, row);
      Bottom = Math.Max(Bottom, row);
    }

    public override bool Equals(Object obj)
    {
      if (obj == null || GetType() != obj.GetType())
      {
        return false;
      }

      BoundingRectangle other = (BoundingRectangle) obj;

      if (Left != other.Left)
      {
        return false;
      }

      if (Right != other.Right)
      {
        return false;
      }

      if (Top != other.Top)
      {
        return false;
      }

      if (Bottom != other.Bottom)
      {
        return false;
      }

      return true;
    }

    public override int GetHashCode()
    {
      // Rectangles that Equals treats as equal have the same four edges, so they always give the
      // same sum.
      return Left + Right + Top + Bottom;
    }
  }
}
