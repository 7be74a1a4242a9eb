using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex.Resources;

namespace Telrirex.AI.Utils
{
    public static partial class WorksheetUtils
    {
        /// <summary>
        /// Adds a report options sheet at the end of the report, its row 1 tagging columns B to E
        /// Title, Value, Lookup and Tooltip, where MoveReportOptionsToNewSheet writes them.
        /// </summary>
        private static JetWorksheet GetNewOptionsSheet()
        {
            using (var sheets = ExcelContext.Instance.Report.Worksheets)
            {
                var sheet = (JetWorksheet)sheets.Add();
                string name = StringResources.ReportOptionsCaption;
                for (int i = 2; sheets.Contains(name); i++)
                {
                    name = StringResources.ReportOptionsCaption + " " + i;
                }
                sheet.Name = name;

                string[] tags = { TagResources.Title, TagResources.Value, TagResources.Lookup, TagResources.Tooltip };
                for (int i = 0; i < tags.Length; i++)
                {
                    using (var cell = sheet.Cell(1, i + 2))
                    {
                        cell.AddTag(tags[i]);
                    }
                }
                return sheet;
            }
        }
    }
}
