/*
 * Holds one argument of a replicated function as either a literal string or a cell reference
 * carrying sheet, row, column, value and an optional name. The range constructor stores offsets
 * from the function's cell, and Update uses them to move relative coordinates when the function is
 * placed elsewhere. Absolute row or column values are left as given. Equality compares every
 * property, including the value objects.
 */
using System;
using System.Diagnostics;
namespace Telrirex.BatchExecution {
	[DebuggerDisplay("{GetDebuggerDisplay()}")]
	class ReplicationArgumentToken {
		public bool RangeRefersToPrecedent {
			get;
			private set;
		}

		public bool IsRange {
			get;
			private set;
		}

		/// <summary>
		/// Neither constructor sets this, so it stays false until a caller sets it, and it takes
		/// part in equality.
		/// </summary>
		public bool HasSpecialCharactersEscaped {
			get;
			set;
		}

		public int RangeRow {
			get;
			private set;
		}

		public int RangeColumn {
			get;
			private set;
		}

		public bool RangeRowAbsolute {
			get;
			private set;
		}

		public bool RangeColumnAbsolute {
			get;
			private set;
		}

		public object RangeValue {
			get;
			private set;
		}
		public string RangeSheet {
			get;
			private set;
		}

		public string RangeName {
			get;
			private set;
		}

		public string Literal {
			get;
			set;
		}

		/// <summary>
		/// Distance from the function's row to the referenced row; Update adds it to the function
		/// row when the row is relative.
		/// </summary>
		public int RangeRowOffset {
			get;
			private set;
		}

		public int RangeColumnOffset {
			get;
			private set;
		}

		public ReplicationArgumentToken(string literal) {
			if (literal == null) {
				throw new ArgumentNullException("literal");
			}
			// This path leaves IsRange false and every range property at its default.
			Literal = literal;
		}
		public ReplicationArgumentToken(bool rangeRefersToPrecedent,
		                  int rangeColumn, bool rangeColumnAbsolute,
		                  int rangeColumnOffset,
		                  int rangeRow, bool rangeRowAbsolute,
		                  int rangeRowOffset,
		                  string rangeSheet, object rangeValue, string rangeName = null) {
			// RangeName may be null if this argument is a constant range value.
			if (string.IsNullOrEmpty(rangeSheet)) {
				// An empty sheet name is rejected just like null, so every range token carries a
				// sheet.
				throw new ArgumentNullException("rangeSheet");
			}
			// Literal stays null on this path, so two range tokens compare equal on Literal.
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
		/// For a relative row with offset -1, functionRow 10 gives RangeRow 9. An absolute row or
		/// column keeps its constructor value.
		/// </summary>
		public void Update(int functionRow, int functionColumn) {
			if (!RangeRowAbsolute) {
				RangeRow = functionRow + RangeRowOffset;
			}
			if (!RangeColumnAbsolute) {
				RangeColumn = functionColumn + RangeColumnOffset;
			}
		}

		string GetDebuggerDisplay() {
			if(!IsRange) {
				return Literal;
			}
			return string.Format("Row: {0}, Column: {1}", RangeRow, RangeColumn);
		}

		public override bool Equals(object obj) {
			// Exact type comparison makes an instance of a derived type unequal to a base
			// instance.
			if (obj == null || GetType() != obj.GetType()) {
				return false;
			}

			ReplicationArgumentToken rat = (ReplicationArgumentToken)obj;

			if (HasSpecialCharactersEscaped != rat.HasSpecialCharactersEscaped) {
				return false;
			}

			if (IsRange != rat.IsRange) {
				return false;
			}

			if (Literal != rat.Literal) {
				return false;
			}

			if (RangeColumn != rat.RangeColumn) {
				return false;
			}

			if (RangeColumnAbsolute != rat.RangeColumnAbsolute) {
				return false;
			}

			if (RangeColumnOffset != rat.RangeColumnOffset) {
				return false;
			}

			if (RangeName != rat.RangeName) {
				return false;
			}

			if (RangeRefersToPrecedent != rat.RangeRefersToPrecedent) {
				return false;
			}

			if (RangeRow != rat.RangeRow) {
				return false;
			}

			if (RangeRowAbsolute != rat.RangeRowAbsolute) {
				return false;
			}

			if (RangeRowOffset != rat.RangeRowOffset) {
				return false;
			}

			if (RangeSheet != rat.RangeSheet) {
				return false;
			}

			// This is true when exactly one value is null, so the Equals call below runs only when
			// both are non-null.
			if ((RangeValue == null) ^ (rat.RangeValue == null)) {
				return false;
			}

			if (RangeValue != null) {
				if (!RangeValue.Equals(rat.RangeValue)) {
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode() {
			return HasSpecialCharactersEscaped.GetHashCode()
				+ IsRange.GetHashCode() + Literal?.GetHashCode()
				?? RangeColumn + RangeColumnAbsolute.GetHashCode() + RangeColumnOffset + RangeName?.GetHashCode()
				?? RangeRefersToPrecedent.GetHashCode() + RangeRow + RangeRowAbsolute.GetHashCode() + RangeSheet?.GetHashCode()
				?? RangeValue?.GetHashCode()
				?? 0;

		}
	}
}
