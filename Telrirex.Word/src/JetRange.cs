/*
 * Wraps a Word range for reading and writing its text and bounds, pasting, inserting pictures and
 * deleting, plus two formatting steps: auto-fitting table columns that hold currency amounts, and
 * normalizing spacing around a currency symbol in the range text. AutoFitTables and AddPicture
 * take several intermediate COM objects and release each in a finally block, so an exception
 * partway still frees them. IsCurrency is the test behind the column detection, and TrimValue
 * applies the same first-or-last-character rule. The range reference is released by Dispose or the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using GartaDex;

namespace Telrirex.Word
{
    internal class JetRange : IDisposable
    {
        #region Properties

        /// <summary>
        /// Builds a new collection wrapper on each read; the caller owns and disposes it.
        /// </summary>
        public JetInlineShapeCollection InlineShapeCollection => new JetInlineShapeCollection(this.Range.InlineShapes);

        /// <summary>
        /// Word reports character positions as int; they are widened to long here.
        /// </summary>
        public long Start => this.Range.Start;

        public long End => this.Range.End;
       
        public string Text {
            get => this.Range.Text; 
            set => this.Range.Text = value;
        }

        private Microsoft.Office.Interop.Word.Range Range { get; set; }

        #endregion

        #region Instance Members

        public JetRange(Microsoft.Office.Interop.Word.Range range)
        {
            this.Range = range ?? throw new ArgumentNullException(nameof(range));
        }

        #endregion

        #region Methods

        public void Select()
        {
            this.Range.Select();
        }

        /// <summary>
        /// For each table in the range, records the 1-based indexes of columns in which a cell it
        /// reads begins or ends with a currency symbol, then sets each recorded column's preferred
        /// width to automatic so Word sizes it from its content. The indexes are kept in ctmCache,
        /// which is created once per call.
        /// </summary>
        public void AutoFitTables()
        {
            JetLogger.Instance.Log();

            Tables tables = null;
            List<int> ctmCache = new List<int>();

            try
            {
                tables = this.Range.Tables;

                foreach (Table table in tables)
                {
                    Microsoft.Office.Interop.Word.Range tableRange = null;
                    Columns columns = null;
                    Rows rows = null;

                    try
                    {
                        tableRange = table.Range;

                        tableRange.Select();

                        table.AllowAutoFit = true;

                        columns = table.Columns;
                        rows = table.Rows;

                        // Rows and columns are walked with 1-based indexes, as Table.Cell expects.
                        for (int rowIndex = 1; rowIndex <= rows.Count; rowIndex++)
                        {
                            for (int columnIndex = 1; columnIndex <= columns.Count; columnIndex++)
                            {
                                Microsoft.Office.Interop.Word.Cell cell = null;

                                try
                                {
                                    if (ctmCache.Contains(columnIndex))
                                    {
                                        break;
                                    }

                                    cell = table.Cell(rowIndex, columnIndex);

                                    if (cell != null)
                                    {
                                        Microsoft.Office.Interop.Word.Range cellRange = null;

                                        try
                                        {
                                            cellRange = cell.Range;

                                            // Word ends each cell's text with a carriage return
                                            // and a bell character, the end-of-cell mark;
                                            // stripping them leaves the visible value, e.g.
                                            // "$12\r\a" becomes "$12", which IsCurrency accepts,
                                            // so that column index is recorded.
                                            string currency = cellRange.Text?.TrimEnd('\r', '\a');

                                            if (this.IsCurrency(currency))
                                            {
                                                ctmCache.Add(columnIndex);
                                            }
                                        }
                                        finally
                                        {
                                            if (cellRange != null)
                                            {
                                                Marshal.ReleaseComObject(cellRange);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    if (cell != null)
                                    {
                                        Marshal.FinalReleaseComObject(cell);
                                    }
                                }
                            }
                        }

                        // A foreach over Columns yields no index, so columnWidthIndex tracks the
                        // 1-based position to match the indexes stored in ctmCache.
                        int columnWidthIndex = 1;
                        foreach (Microsoft.Office.Interop.Word.Column column in columns)
                        {
                            try
                            {
                                if (ctmCache.Contains(columnWidthIndex))
                                {
                                    column.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthAuto;
                                    // Automatic type with a zero width clears any fixed width, so
                                    // Word sizes the column to its content.
                                    column.PreferredWidth = 0.0f;
                                }
                            }
                            finally
                            {
                                // Each enumerated column is its own COM object and is released
                                // whether or not the width change succeeds.
                                Marshal.ReleaseComObject(column);
                            }

                            columnWidthIndex++;
                        }
                    }
                    finally
                    {
                        if (columns != null)
                        {
                            Marshal.ReleaseComObject(columns);
                        }

                        if (rows != null)
                        {
                            Marshal.ReleaseComObject(rows);
                        }

                        if (tableRange != null)
                        {
                            Marshal.ReleaseComObject(tableRange);
                        }

                        // table comes from the foreach over tables and is released here, after the
                        // objects taken from it.
                        if (table != null)
                        {
                            Marshal.ReleaseComObject(table);
                        }
                    }
                }
            }
            finally
            {
                if (tables != null)
                {
                    Marshal.ReleaseComObject(tables);
                }
            }
        }

        /// <summary>
        /// Trims the text and, when it is longer than one character and starts or ends with a
        /// currency symbol, removes every space from the amount and puts one space between amount
        /// and symbol: "$1 234" becomes "$ 1234" and "1 234 €" becomes "1234 €". A leading symbol
        /// is checked first. Null text leaves the range untouched; other text is written back even
        /// when no symbol was found.
        /// </summary>
        public void TrimValue()
        {
            JetLogger.Instance.Log();

            string text = this.Text;

            if (text != null)
            {
                // Trim also strips carriage returns, so a trailing paragraph mark read with the
                // text is not written back.
                text = text.Trim();

                if (text.Length > 1)
                {
                    char firstChar = text[0];
                    char lastChar  = text[text.Length - 1];

                    if (Char.GetUnicodeCategory(firstChar) == UnicodeCategory.CurrencySymbol)
                    {
                        text = $"{firstChar} {text.Substring(1).Replace(" ", String.Empty)}";
                    }
                    else if(Char.GetUnicodeCategory(lastChar) == UnicodeCategory.CurrencySymbol)
                    {
                        text = $"{text.Substring(0, text.Length - 1).Replace(" ", String.Empty)} {lastChar}";
                    }
                }

                this.Text = text;
            }
        }

        public void PasteAndFormatOriginal()
        {
            this.Range.PasteAndFormat(WdRecoveryType.wdFormatOriginalFormatting);
        }

        /// <summary>
        /// Null or empty fileName throws; the Type.Missing arguments leave linking, saving with the
        /// document and placement to Word's defaults. altText is applied only when not null, so an
        /// empty string does set empty alternative text.
        /// </summary>
        public void AddPicture(string fileName, string altText = null)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            InlineShapes inlineShapes = null; 

            Microsoft.Office.Interop.Word.InlineShape inlineShape = null;

            try
            {
                inlineShapes = this.Range.InlineShapes;

                inlineShape = inlineShapes.AddPicture(fileName, Type.Missing, Type.Missing, Type.Missing);

                if (altText != null)
                {
                    inlineShape.AlternativeText = altText;
                }
            }
            finally
            {
                // Both COM references are released even if AddPicture or setting the alternative
                // text throws; the inserted picture stays in the document.
                if (inlineShapes != null)
                {
                    Marshal.ReleaseComObject(inlineShapes);
                }

                if (inlineShape != null)
                {
                    Marshal.ReleaseComObject(inlineShape);
                }
            }
        }

        public void Delete()
        {
            this.Range.Delete(Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Returns true when the trimmed text begins or ends with a character of Unicode category
        /// CurrencySymbol, such as "$" in "$5" or "€" in "5 €"; null, empty or whitespace-only text
        /// returns false.
        /// </summary>
        private bool IsCurrency(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();

            if (text.Length < 1)
            {
                return false;
            }

            char firstChar = text[0];
            char lastChar = text[text.Length - 1];

            if(Char.GetUnicodeCategory(firstChar) == UnicodeCategory.CurrencySymbol)
            {
                return true;
            }
            else if(Char.GetUnicodeCategory(lastChar) == UnicodeCategory.CurrencySymbol)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        /// <summary>
        /// Releases the range reference once; later calls find Disposed set and do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (Range != null)
                {
                    Marshal.ReleaseComObject(Range);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetRange()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
