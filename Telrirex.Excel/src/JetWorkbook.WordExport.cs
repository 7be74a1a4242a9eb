using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Excel
{
    /// <summary>
    /// What the Word export (Telrirex.WordExport) reads from and keeps in the report: its export settings, held
    /// serialized in a custom document property, and the charts of every sheet.
    /// </summary>
    internal partial class JetWorkbook
    {
        private const string WordExportSettingsProperty = "JetWordExportSettings";

        /// <summary>
        /// A report without stored settings gives new default settings.
        /// </summary>
        public DataExportSettings GetWordExportSettings() => DataExportSettings.Load(GetDocumentProperty(WordExportSettingsProperty));

        public void SaveWordExportSettings(DataExportSettings settings) => SetDocumentProperty(WordExportSettingsProperty, settings.ToString());

        /// <summary>
        /// The caller owns the charts and disposes them.
        /// </summary>
        public IEnumerable<IJetChart> GetCharts()
        {
            using (var sheets = Worksheets)
            {
                return sheets.Cast<JetWorksheet>().SelectMany(sheet =>
                {
                    using (sheet)
                    {
                        return sheet.GetCharts();
                    }
                }).ToList();
            }
        }
    }
}
