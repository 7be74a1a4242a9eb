/*
 * Checks snippets, which are ranges taken from an Excel sheet, stored as XML in a folder and
 * dropped elsewhere, through the add-in's wrappers over Excel interop. One test saves B2:C2 and
 * reloads it, drops it at D5 and follows where the formula and its reference land. Another drops
 * an option-bearing snippet on a workbook without an options sheet. The last two check that
 * unknown XML is refused and that clones compare equal.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Models;
using Telrirex.Snippets;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.Snippets
{
    public class SnippetTests
    {
        [Fact]
        public void Snippet_taken_from_a_sheet_is_saved_loaded_and_dropped_elsewhere()
        {
            var sheet = new ExcelApplication(new Excel.ApplicationClass()).AddWorkbook().ActiveWorksheet;
            sheet.Cell(2, 2).Formula = "Sales";
            sheet.Cell(2, 3).Formula = "=B2&\"!\"";
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            // Create records B2:C2 with the workbook's names under the name "Greeting". The
            // collection writes it to the folder, and LoadXml reads it back. The error callback
            // rethrows, so any load problem fails the test.
            new SnippetCollection(folder).Add(Snippet.Create(sheet.GetRange("B2:C2"), sheet.Parent.Names, "Greeting"));
            Snippet snippet = SnippetCollection.LoadXml(folder, e => throw e).Single();
            // Dropping at D5 (row 5, column 4) recomputes the element locations.
            snippet.SetDropRange(sheet.Cell(5, 4));
            snippet.UpdateLocations();

            // The C2 formula is stored with its reference to B2 replaced by the placeholder {0}.
            // The reference ids tie it to the reference cache.
            var formula = snippet.LayoutElements.Single(e => e.Value == "={0}&\"!\"");
            Assert.Equal(new Location(0, 4, 4), formula.Location);
            // The referenced cell's location is expected to differ from the formula's only in its
            // second value, as B2 sits beside C2.
            Assert.Equal(new Location(0, 3, 4), snippet.ReferenceCache.GetLocationsAt(formula.ReferenceIds.ToArray()).Single().Location);
            Assert.Equal("Greeting", snippet.Name);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Option_of_a_snippet_dropped_on_a_workbook_without_options_goes_to_a_new_tagged_options_sheet()
        {
            var sheet = new ExcelApplication(new Excel.ApplicationClass()).AddWorkbook().ActiveWorksheet;
            // Built in code: one option whose named location is in Options address mode, with
            // OptionsGridIndex set to 1.
            var snippet = new Snippet { Name = "Dated", OptionsGridIndex = 1 };
            snippet.Options.Add(new OptionSnippet("Start Date", "*", "StartDate"));
            snippet.NamedLocations.Add(new NamedLocation { Name = "StartDate", Location = new Location(1, 2, 1), AddressMode = AddressMode.Options });

            snippet.SetDropRange(sheet.Cell(3, 3));
            snippet.UpdateLocations();

            // The new workbook had no options sheet, so the drop is expected to add one as the
            // second worksheet. Title and Value tags in row 1, columns 2 and 3, mark that sheet.
            var options = (JetWorksheet)sheet.Parent.Worksheets[2];
            Assert.True(options.Cell(1, 2).ContainsTag(TagResources.Title) && options.Cell(1, 3).ContainsTag(TagResources.Value));
            // The layout starts with the Option tag, the option's caption and its "*" value. The
            // third element keeps the named location's Location(1, 2, 1), and the fourth is the
            // Hide tag.
            Assert.Equal(new[] { TagResources.Option, "Start Date", "*" }, snippet.LayoutElements.Take(3).Select(e => e.Value));
            Assert.Equal(new Location(1, 2, 1), snippet.LayoutElements[2].Location);
            Assert.Equal(new Location(1, 2, 1), snippet.NamedLocations.Single().Location);
            Assert.Equal(TagResources.Hide, snippet.LayoutElements[3].Value);
        }

        [Fact]
        public void Snippet_file_with_an_unknown_element_is_refused()
        {
            const string xml = "<snippet xmlns=\"http://www.vendor.example/snippets.ns\"><macro /></snippet>";

            // The root is in the snippet namespace but holds an unknown macro element; loading
            // must throw BelroTiaException rather than skip it.
            Assert.Throws<BelroTiaException>(() => Snippet.LoadXml(XmlReader.Create(new StringReader(xml)), "Bad"));
        }

        [Fact]
        public void Clone_of_a_described_snippet_equals_it()
        {
            var snippet = new Snippet { Name = "Sales", Description = "Monthly sales" };

            // Assert.Equal compares with Equals. The clone is a separate instance, so this passes
            // only if Snippet equality compares content.
            Assert.Equal(snippet, snippet.Clone());
        }
    }
}
