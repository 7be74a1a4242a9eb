/*
 * Builds a financials snippet from FinancialsViewModel inside a live Excel context and checks its
 * layout and references. The workbook is first given names matching the option captions, as an
 * earlier drop would leave. The snippet then finds these names instead of creating new options.
 * The amount formula's last reference must be the company name, and the variance formula must
 * reference the amount and budget cells of the account row.
 */
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Models;
using Telrirex.FastFinancials.ViewModels;
using Telrirex.Framework;
using Telrirex.Snippets;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.FastFinancials
{
    /// <summary>
    /// ExcelContext is a single shared instance, so tests in this collection run one at a time.
    /// </summary>
    [Collection("ExcelContext")]
    public class FastFinancialsTests
    {
        [Fact]
        public void Selected_account_becomes_a_snippet_that_reads_the_option_names_already_in_the_workbook()
        {
            // The context has to exist before the main thread is recorded and before the workbook
            // is taken from ExcelContext.Instance.
            ExcelContext.Init(new Excel.ApplicationClass());
            ExcelThreadUtility.SetMainThread();
            var sheet = ExcelContext.Instance.Application.AddWorkbook().ActiveWorksheet;
            // The option names an earlier drop left in the workbook.
            string company = NamedLocation.ScrubName(StringResources.CompanyFilterCaption);
            // Captions are scrubbed into valid workbook names, and the company name is appended
            // last.
            var names = new[] { StringResources.StartDateCaption, StringResources.EndDateCaption, string.Format(StringResources.GlobalDimCaption, 1),
                string.Format(StringResources.GlobalDimCaption, 2), StringResources.BudgetCaption }.Select(NamedLocation.ScrubName).Concat(new[] { company });
            int row = 1;
            foreach (string name in names)
            {
                // The post-increment places the six names in column A, rows 21 through 26.
                sheet.Parent.Names.Add(name, sheet.Cell(20 + row++, 1), AddressMode.Absolute);
            }
            var model = new FinancialsViewModel(() => { });
            Assert.Equal(6, model.AccountFields.Count);
            model.AmountColumn.IsSelected = true;
            model.BudgetColumn.IsSelected = true;
            model.VarianceColumn.IsSelected = true;
            model.Accounts.Add(new AccountViewModel { Number = "1000", Name = "Cash", HasBalance = true, IsSelected = true });

            // The snippet only gets final locations after a drop range is set and UpdateLocations
            // runs.
            Snippet snippet = model.CreateSnippet();
            snippet.SetDropRange(sheet.Cell(2, 2));
            snippet.UpdateLocations();

            // Rows 0-2 of the block hold the dates; the account row follows with number, amount, budget and variance.
            Assert.Empty(snippet.Options);
            var amount = snippet.LayoutElements.Single(e => e.Value.StartsWith("=GL(\"" + TagResources.Balance));
            Assert.Equal(new Location(0, 2, 4), amount.Location);
            // The last reference of the balance formula is the company filter name.
            Assert.Equal(company, snippet.ReferenceCache.GetLocationsAt(amount.ReferenceIds.ToArray()).Last().Name);
            var variance = snippet.LayoutElements.Single(e => e.Value == "={0}-{1}");
            Assert.Equal(new[] { new Location(0, 2, 4), new Location(0, 3, 4) },
                snippet.ReferenceCache.GetLocationsAt(variance.ReferenceIds.ToArray()).Select(r => r.Location));
            // Dropping the snippet adds no worksheet.
            Assert.Equal(1, ExcelContext.Instance.Report.Worksheets.Count);
        }
    }
}
