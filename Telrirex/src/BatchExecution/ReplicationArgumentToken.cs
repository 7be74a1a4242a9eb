/*
 * Describes one argument in a replicated formula, either as literal text or as a cell reference
 * with a sheet, row, column, a per-axis absolute flag and offsets. Update points the relative axes
 * at a new function cell by adding the stored offsets to that cell's row and column. Absolute axes
 * keep their stored values. Equals compares every field, so two tokens stop being equal once
 * Update moves only one of them.
 */
using System;
using System.Diagnostics;

namespace Telrirex.BatchExecution
{
    [DebuggerDisplay("{GetDebuggerDisplay()}")]
    internal class ReplicationArgumentToken
    {
        public bool RangeRefersToPrecedent { get; private set; }

        public bool IsRange { get; private set; }

        public bool HasSpecialCharactersEscaped { get; set; }

        /// <summary>
        /// Holds the current target row; for a relative row, each Update replaces it.
        /// </summary>
        public int RangeRow { get; private set; }

        public int RangeColumn { get; private set; }

        public bool RangeRowAbsolute { get; private set; }

        public bool RangeColumnAbsolute { get; private set; }

        public object RangeValue { get; private set; }

        public string RangeSheet { get; private set; }

        public string RangeName { get; private set; }
        
        public string Literal { get; set; }
        
        /// <summary>
        /// Distance from the function cell to the referenced row; used only when RangeRowAbsolute
        /// is false.
        /// </summary>
        public int RangeRowOffset { get; private set; }

        public int RangeColumnOffset { get; private set; }

        /// <summary>
        /// A literal token keeps IsRange false and every range field at its default.
        /// </summary>
        public ReplicationArgumentToken(string literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException("literal");
            }

            Literal = literal;
        }

        public ReplicationArgumentToken(bool rangeRefersToPrecedent, int rangeColumn, bool rangeColumnAbsolute,
            int rangeColumnOffset, int rangeRow, bool rangeRowAbsolute, int rangeRowOffset, string rangeSheet,
            object rangeValue, string rangeName = null)
        {
            // A range token needs a sheet, while rangeValue and rangeName may be null.
            if (string.IsNullOrEmpty(rangeSheet))
            {
                throw new ArgumentNullException("rangeSheet");
            }

            IsRange = true;
            RangeRefersToPrecedent = rangeRefersToPrecedent;
            RangeColumn = rangeColumn;
            RangeColumnAbsolute = rangeColumnAbsolute;
            RangeColumnOffset = rangeColumnOffset;
            RangeRow = rangeRow;
            RangeRowAbsolute = rangeRowAbsolute;
            RangeRowOffset = rangeRowOffset;
            RangeSheet = rangeSheet;
            RangeValue = rangeValue;
            RangeName = rangeName;
        }

        /// <summary>
        /// Example: with RangeRowOffset -1 and a relative row, a function at row 10, column 4 sets
        /// RangeRow to 9. An absolute column keeps its value whatever functionColumn is.
        /// </summary>
        public void Update(int functionRow, int functionColumn)
        {
            if (!RangeRowAbsolute)
            {
                RangeRow = functionRow + RangeRowOffset;
            }

            if (!RangeColumnAbsolute)
            {
                RangeColumn = functionColumn + RangeColumnOffset;
            }
        }

        /// <summary>
        /// Shows the target row and column for a range token and the literal text otherwise.
        /// </summary>
        private string GetDebuggerDisplay()
        {
            if (IsRange)
            {
                return string.Format("Row: {0}, Column: {1}", this.RangeRow, this.RangeColumn);
            }

            return this.Literal;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var comp = (ReplicationArgumentToken)obj;

            if (HasSpecialCharactersEscaped != comp.HasSpecialCharactersEscaped)
            {
                return false;
            }

            if (IsRange != comp.IsRange)
            {
                return false;
            }

            // Literal compares with string ==, which is ordinal, so two null literals, as on range
            // tokens, match.
            if (Literal != comp.Literal)
            {
                return false;
            }

            if (RangeColumn != comp.RangeColumn)
            {
                return false;
            }

            if (RangeColumnAbsolute != comp.RangeColumnAbsolute)
            {
                return false;
            }

            if (RangeColumnOffset != comp.RangeColumnOffset)
            {
                return false;
            }

            if (RangeName != comp.RangeName)
            {
                return false;
            }

            if (RangeRefersToPrecedent != comp.RangeRefersToPrecedent)
            {
                return false;
            }

            if (RangeRow != comp.RangeRow)
            {
                return false;
            }

            if (RangeRowAbsolute != comp.RangeRowAbsolute)
            {
                return false;
            }

            if (RangeRowOffset != comp.RangeRowOffset)
            {
                return false;
            }

            // RangeSheet compares ordinally and with case, unlike the sheet ordering in
            // CellKeyComparer, which ignores case.
            if (RangeSheet != comp.RangeSheet)
            {
                return false;
            }

            // Values are compared with their own Equals, so two separate arrays holding the same
            // elements count as different.
            if ((RangeValue == null ^ comp.RangeValue == null) ||
                (RangeValue != null && !RangeValue.Equals(comp.RangeValue)))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return HasSpecialCharactersEscaped.GetHashCode() +
                   IsRange.GetHashCode() +
                   Literal?.GetHashCode() ??
                   RangeColumn + RangeColumnAbsolute.GetHashCode() + RangeColumnOffset + RangeName?.GetHashCode() ??
                   RangeRefersToPrecedent.GetHashCode() + RangeRow + RangeRowAbsolute.GetHashCode() +
                   RangeSheet?.GetHashCode() ??
                   RangeValue?.GetHashCode() ?? 0;
        }
    }
}
