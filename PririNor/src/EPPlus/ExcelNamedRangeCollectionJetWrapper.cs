/*
 * Adapts the EPPlus workbook name collection to IJetNamedRangeCollection. Lookups, deletes and
 * enumeration compare the EPPlus Name property with exact, case-sensitive string equality. Every
 * read hands out a new ExcelNamedRangeJetWrapper around the underlying EPPlus name, so the
 * wrappers keep no state of their own. Add unwraps an ExcelRangeJetWrapper to reach its EPPlus
 * range before passing it on.
 */
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using OfficeOpenXml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PririNor.EPPlus
{
    /// <summary>
    /// Wrapper for implementing IJetNamedRangeCollection using official ExcelNamedRangeCollection directly.
    /// </summary>
    internal class ExcelNamedRangeCollectionJetWrapper : IJetNamedRangeCollection, IEnumerable<IJetNamedRange>
    {
        private readonly ExcelNamedRangeCollection myEpplusNames;
        private readonly ExcelWorksheetJetWrapper myWorksheet;

        public ExcelNamedRangeCollectionJetWrapper(ExcelNamedRangeCollection names, ExcelWorksheetJetWrapper worksheet)
        {
            myEpplusNames = names ?? throw new ArgumentNullException(nameof(names));
            myWorksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public IJetNamedRange this[string name]
        {
            get
            {
                // Contains is called without a sheet name, so only an exact unqualified match
                // passes; a missing name throws IndexOutOfRangeException instead of returning
                // null.
                if (Contains(name))
                {
                    var epplusRange = myEpplusNames[name];
                    return new ExcelNamedRangeJetWrapper(epplusRange);
                }
                throw new IndexOutOfRangeException();
            }
        }

        public int Count => myEpplusNames.Count;
        public void Add(string name, IJetRange range, AddressMode addressMode)
        {
            // A null or empty name is rejected before EPPlus sees it.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            // Extract ExcelRange from IJetRange
            var excelRange = (range as ExcelRangeJetWrapper)?.ExcelRange;
            myEpplusNames.Add(name, excelRange);
        }

        public bool Contains(string name, string sheetName = null)
        {
            // Null or empty names are reported as absent instead of throwing.
            if (string.IsNullOrEmpty(name))
                return false;

            // With a sheet name, the two are joined with '!': sheet 'Data' and name 'Total' are
            // matched against 'Data!Total'. Without one, the bare name is compared.
            if (!string.IsNullOrEmpty(sheetName))
            {
                // Match sheet-qualified name (e.g., "Sheet1!rangeName")
                var qualifiedName = $"{sheetName}!{name}";
                return myEpplusNames.Any(n => n.Name == qualifiedName);
            }

            return myEpplusNames.Any(n => n.Name == name);
        }

        public void Delete(string name)
        {
            // Looking the name up first makes deleting an unknown name a silent no-op.
            var epplusName = myEpplusNames.FirstOrDefault(n => n.Name == name);
            if (epplusName != null)
            {
                myEpplusNames.Remove(epplusName.Name);
            }
        }

        public IEnumerator<IJetNamedRange> GetEnumerator()
        {
            // Wrappers are created lazily as the caller iterates, one new object per name on each
            // pass.
            foreach (var name in myEpplusNames)
            {
                yield return new ExcelNamedRangeJetWrapper(name);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Nothing owned here needs releasing, so disposal does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
