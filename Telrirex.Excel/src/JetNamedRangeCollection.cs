/*
 * Exposes an Excel workbook's Names collection as a sequence of JetNamedRange wrappers, skipping
 * names whose MacroType is xlFunction or xlCommand. Count, Contains and the indexer work by
 * walking that sequence, and Add and Delete check it first through Contains. Each wrapper is
 * disposed as the walk goes on, which releases its COM reference. Add and Delete throw
 * InvalidOperationException on a duplicate or missing name and release the COM objects they fetch
 * in finally blocks.
 */
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using System;
using System.Collections.Generic;

namespace Telrirex.Excel
{
    internal class JetNamedRangeCollection : IJetNamedRangeCollection
    {
        #region Properties

        /// <summary>
        /// Checks for the name with a full walk first, then fetches the item again by name, and an
        /// unknown name throws IndexOutOfRangeException.
        /// </summary>
        public IJetNamedRange this[string name] => this.Contains(name) ? new JetNamedRange(Names.Item(name, Type.Missing, Type.Missing)) : throw new IndexOutOfRangeException();

        public int Count
        {
            get
            {
                int result = 0;

                // There is no cached count: every named range is wrapped, counted and disposed, so
                // the result leaves out the skipped macro names.
                foreach (var namedRange in this)
                {
                    using (namedRange)
                        result++;
                }

                return result;
            }
        }

        private Microsoft.Office.Interop.Excel.Names Names { get; set; }

        private bool Disposed { get; set; } = false;

        #endregion Properties

        #region Constructors

        public JetNamedRangeCollection(Microsoft.Office.Interop.Excel.Names names)
        {
            this.Names = names;
        }

        #endregion Constructors

        #region Methods

        public void Add(string name, IJetRange range, AddressMode addressMode)
        {
            if (this.Contains(name))
            {
                throw new InvalidOperationException($"A named range with the name '{name}' already exists.");
            }

            Microsoft.Office.Interop.Excel.Name excelName = null;

            try
            {
                // The target is written as = followed by the range address in the requested mode.
                // The returned Name is released at once because no wrapper is kept.
                excelName = Names.Add(name, $"={range.GetAddress(addressMode, true)}", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            finally
            {
                if (excelName != null)
                    Marshal.ReleaseComObject(excelName);
            }
        }

        public bool Contains(string name, string sheetName = null)
        {
            if (!string.IsNullOrWhiteSpace(sheetName))
            {
                // With a sheet given, the search is for the sheet-scoped form, so sheet Data and
                // name Total give Data!Total. A sheet name holding a space or apostrophe goes
                // through Quote("'") first.
                name = (sheetName.Contains("'") || sheetName.Contains(" ")) ? $"{sheetName.Quote("'")}!{name}" : $"{sheetName}!{name}";
            }

            foreach (var namedRange in this)
            {
                using (namedRange)
                {
                    if (namedRange.Name.IsEquivalentTo(name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Delete(string name)
        {
            if (!Contains(name))
            {
                throw new InvalidOperationException($"A named range with the name '{name}' does not exist.");
            }

            Microsoft.Office.Interop.Excel.Name excelName = null;

            try
            {
                excelName = Names.Item(name, Type.Missing, Type.Missing);
                excelName.Delete();
            }
            finally
            {
                if (excelName != null)
                    Marshal.ReleaseComObject(excelName);
            }
        }

        public IEnumerator<IJetNamedRange> GetEnumerator()
        {
            // Excel names are indexed from 1, and Names.Count is read again on each pass.
            for (int i = 1; i <= Names.Count; i++)
            {
                var excelName = ExcelThreadUtility.InvokeIfRequired(() => Names.Item(i, Type.Missing, Type.Missing));

                switch (excelName.MacroType)
                {
                    case Microsoft.Office.Interop.Excel.XlXLMMacroType.xlFunction:
                    case Microsoft.Office.Interop.Excel.XlXLMMacroType.xlCommand:
                        {
                            // Function and command macro names are released here and never
                            // yielded, so callers see only the other names.
                            Marshal.ReleaseComObject(excelName);
                            break;
                        }

                    default:
                        {
                            // The wrapper takes over the COM object, and disposing it releases the
                            // reference, as Count and Contains do.
                            yield return new JetNamedRange(excelName);
                            break;
                        }
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                try
                {
                    // Releases only the Names collection, while wrappers already handed out keep
                    // their own Name references.
                    Marshal.ReleaseComObject(Names);
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                }

                Names = null;
                Disposed = true;
            }
        }

        ~JetNamedRangeCollection()
        {
            this.Dispose(false);
        }

        #endregion Methods
    }
}
