using System.Linq;
using GartaDex.Resources;

namespace Telrirex.Snippets
{
    internal partial class Snippet
    {
        /// <summary>
        /// Adds the report options sheet after the last sheet. Row 1 tags the title, the value and,
        /// when an option has a lookup formula, the lookup column; the options start on row 2. The
        /// columns and the row given back are zero-based, like the ones UpdateExistingOptions gives.
        /// </summary>
        private void AddOptionsSheet(ITelrirexWorksheetCollection workSheets, out int gridIndex, out int titleColumn,
                                     out int valueColumn, out int lookupColumn, out int optionRow)
        {
            titleColumn = 1;
            valueColumn = 2;
            lookupColumn = Options.Any(o => !string.IsNullOrEmpty(o.LookupFormula)) ? 3 : -1;
            optionRow = 1;

            using (ITelrirexWorksheet optionsSheet = workSheets.Add())
            {
                gridIndex = workSheets.Count - 1;
                optionsSheet.ReplicationCell(1, titleColumn + 1).Formula = TagResources.Title;
                optionsSheet.ReplicationCell(1, valueColumn + 1).Formula = TagResources.Value;
                if (lookupColumn != -1)
                {
                    optionsSheet.ReplicationCell(1, lookupColumn + 1).Formula = TagResources.Lookup;
                }
            }
        }
    }
}
