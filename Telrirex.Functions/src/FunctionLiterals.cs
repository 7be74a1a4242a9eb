/*
 * Holds the separators, braces and table-column reference format used to read and write formula
 * text, with invariant defaults kept as constants and per-instance overrides. Each override getter
 * falls back to its constant when the value is null or empty. The table-column format is instead
 * requested from LoadTableColumnReferenceFormatStringLocalEvent handlers on the first read while
 * it is empty. Load reads the six values in order from a string array, ToString writes them
 * tab-separated in the same order, and equality and hashing use only the first five.
 */
using System;
using System.Text;

namespace Telrirex.Functions
{
    internal class FunctionLiterals
    {
        #region Constants

        public const string ListSeparator = ",";
        public const string ColumnSeparator = ",";
        public const string RowSeparator = ";";
        public const string LeftBrace = "{";
        public const string RightBrace = "}";
        public const string FunctionStart = "(";
        public const string FunctionEnd = ")";

        public const string TableColumnReferenceFormatString = "[[#This Row],[{0}]]";
        public const string Excel2010TableColumnReferenceFormatString = "[@[{0}]]";

        #endregion

        #region Properties

        private string myListSeparatorLocal = FunctionLiterals.ListSeparator;

        /// <summary>
        /// Assigning null or an empty string does not leave the separator empty: the next read
        /// restores ListSeparator and stores it back. The row, column and brace properties below
        /// follow the same rule.
        /// </summary>
        public String ListSeparatorLocal
        {
            get
            {
                if (string.IsNullOrEmpty(myListSeparatorLocal))
                {
                    myListSeparatorLocal = FunctionLiterals.ListSeparator;
                }
                return myListSeparatorLocal;
            }
            set { myListSeparatorLocal = value; }
        }

        private string myRowSeparatorLocal = FunctionLiterals.RowSeparator;

        public String RowSeparatorLocal
        {
            get
            {
                if (string.IsNullOrEmpty(myRowSeparatorLocal))
                {
                    myRowSeparatorLocal = FunctionLiterals.RowSeparator;
                }
                return myRowSeparatorLocal;
            }
            set { myRowSeparatorLocal = value; }
        }

        private string myColumnSeparatorLocal = FunctionLiterals.ColumnSeparator;

        public String ColumnSeparatorLocal
        {
            get
            {
                if (string.IsNullOrEmpty(myColumnSeparatorLocal))
                {
                    myColumnSeparatorLocal = FunctionLiterals.ColumnSeparator;
                }
                return myColumnSeparatorLocal;
            }
            set { myColumnSeparatorLocal = value; }
        }

        private string myLeftBraceLocal = FunctionLiterals.LeftBrace;

        public String LeftBraceLocal
        {
            get
            {
                if (string.IsNullOrEmpty(myLeftBraceLocal))
                {
                    myLeftBraceLocal = FunctionLiterals.LeftBrace;
                }
                return myLeftBraceLocal;
            }
            set { myLeftBraceLocal = value; }
        }

        private string myRightBraceLocal = FunctionLiterals.RightBrace;

        public String RightBraceLocal
        {
            get
            {
                if (string.IsNullOrEmpty(myRightBraceLocal))
                {
                    myRightBraceLocal = FunctionLiterals.RightBrace;
                }
                return myRightBraceLocal;
            }
            set { myRightBraceLocal = value; }
        }

        /// <summary>
        /// This field starts null, unlike the others, so the first read raises the event.
        /// </summary>
        private string myTableColumnReferenceFormatStringLocal = null;

        public String TableColumnReferenceFormatStringLocal
        {
            get
            {
                // The event data starts as the invariant format, and a handler may replace Data;
                // whatever Data holds afterwards is cached. If handlers leave it null or empty,
                // the event is raised again on the next read.
                if (string.IsNullOrEmpty(myTableColumnReferenceFormatStringLocal))
                {
                    var eventArgs = new GartaDex.EventArgs<string>(FunctionLiterals.TableColumnReferenceFormatString);
                    OnLoadTableColumnReferenceFormatStringLocalEvent(eventArgs);
                    myTableColumnReferenceFormatStringLocal = eventArgs.Data;
                }
                return myTableColumnReferenceFormatStringLocal;
            }
            set { myTableColumnReferenceFormatStringLocal = value; }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Reads six consecutive entries from index on, in the order column separator, row
        /// separator, list separator, left brace, right brace, table-column format. It leaves index
        /// just past them so the caller can keep reading the same line. Example: index 2 on a line
        /// of 8 entries passes the check, because 8 is not less than 2 + 6, and index ends at 8.
        /// </summary>
        public static FunctionLiterals Load(ref int index, string[] line)
        {
            if (line == null)
            {
                throw new ArgumentNullException("line");
            }
            if (index < 0 || line.Length < index + 6)
            {
                throw new ArgumentException(
                    "The index is invalid or there are not enough tokens remaining in the line to contruct the FunctionLiterals.");
            }
            // An empty entry falls back to the default through the getters. No handler can be
            // attached to the new instance yet, so an empty table-column entry is resolved on its
            // first read, not here.
            return new FunctionLiterals
            {
                ColumnSeparatorLocal = line[index++],
                RowSeparatorLocal = line[index++],
                ListSeparatorLocal = line[index++],
                LeftBraceLocal = line[index++],
                RightBraceLocal = line[index++],
                TableColumnReferenceFormatStringLocal = line[index++]
            };
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised from the TableColumnReferenceFormatStringLocal getter with the invariant format
        /// as Data; handlers supply a replacement by setting Data.
        /// </summary>
        public event EventHandler<GartaDex.EventArgs<string>> LoadTableColumnReferenceFormatStringLocalEvent;

        protected virtual void OnLoadTableColumnReferenceFormatStringLocalEvent(GartaDex.EventArgs<string> e)
        {
            if (LoadTableColumnReferenceFormatStringLocalEvent != null)
            {
                LoadTableColumnReferenceFormatStringLocalEvent(this, e);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The output order matches the order in which Load reads the values. Reading
        /// TableColumnReferenceFormatStringLocal here can raise the event.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(ColumnSeparatorLocal);
            builder.Append("\t");
            builder.Append(RowSeparatorLocal);
            builder.Append("\t");
            builder.Append(ListSeparatorLocal);
            builder.Append("\t");
            builder.Append(LeftBraceLocal);
            builder.Append("\t");
            builder.Append(RightBraceLocal);
            builder.Append("\t");
            builder.Append(TableColumnReferenceFormatStringLocal);
            return builder.ToString();
        }

        /// <summary>
        /// The table-column format is not compared, so two instances that differ only there are
        /// equal. Because the getters substitute defaults, an unset separator equals one explicitly
        /// set to its default.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var literals = (FunctionLiterals)obj;
            if (ColumnSeparatorLocal != literals.ColumnSeparatorLocal)
            {
                return false;
            }
            if (RowSeparatorLocal != literals.RowSeparatorLocal)
            {
                return false;
            }
            if (ListSeparatorLocal != literals.ListSeparatorLocal)
            {
                return false;
            }
            if (LeftBraceLocal != literals.LeftBraceLocal)
            {
                return false;
            }
            if (RightBraceLocal != literals.RightBraceLocal)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the same five values that Equals compares, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ColumnSeparatorLocal.GetHashCode() + RowSeparatorLocal.GetHashCode() + ListSeparatorLocal.GetHashCode()
                + LeftBraceLocal.GetHashCode() + RightBraceLocal.GetHashCode();
        }

        #endregion
    }
}
