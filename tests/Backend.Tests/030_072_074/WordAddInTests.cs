using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GartaDex;
using Microsoft.Office.Core;
using Moq;
using Telrirex.Word;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Backend.Tests.WordAddIn
{
    public class WordAddInTests
    {
        /// <summary>
        /// The button the ribbon's menu XML offers first, as Office hands it to the callback.
        /// </summary>
        private static IRibbonControl FirstButton(string menu)
        {
            string tag = XDocument.Parse(menu).Descendants().First(e => e.Name.LocalName == "button").Attribute("tag").Value;
            return Mock.Of<IRibbonControl>(c => c.Tag == tag);
        }

        [Fact]
        public void Ribbon_places_a_range_and_a_chart_that_the_export_fills_with_a_table_and_the_chart_picture()
        {
            var settings = new DataExportSettings();
            settings.NamedRangeNames.Add("Sales");
            settings.SerializedCharts.Add(new ChartInfo("Sales by region", 0.5, "Chart 1"));
            Directory.CreateDirectory(Path.GetDirectoryName(WordUtility.WordExportSettingsFilePath));
            File.WriteAllText(WordUtility.WordExportSettingsFilePath, settings.ToString());
            var word = new Word.Application();
            var addIn = new ThisAddIn(word);
            var ribbon = (Ribbon)addIn.CreateRibbonExtensibilityObject();
            ribbon.Ribbon_Load(Mock.Of<IRibbonUI>());
            Word.Document document;
            try
            {
                document = word.Documents.Add();
            }
            finally
            {
                File.Delete(WordUtility.WordExportSettingsFilePath);
            }

            Assert.True(ribbon.JetAddInTab_GetVisible(null));
            ribbon.InsertRangeButton_OnAction(FirstButton(ribbon.InsertRangeMenu_GetContent(null)));
            ribbon.InsertChartButton_OnAction(FirstButton(ribbon.InsertChartMenu_GetContent(null)));
            Assert.Equal(new[] { "Sales by region", "Sales" }, document.ContentControls.Cast<Word.ContentControl>().Select(c => c.Title));

            using (var jetDocument = new JetDocument(word.ActiveDocument))
            {
                Word.ApplicationClass.Clipboard = new object[,] { { "Region", "Amount" }, { "North", "$1200" } };
                jetDocument.PasteContentControlData("Sales", true);
                Word.ApplicationClass.Clipboard = new Bitmap(300, 400);
                jetDocument.PasteContentControlChart(WordUtility.WordTags.JetTag + " Chart 1", true);
            }

            Assert.Equal(0, document.ContentControls.Count);
            Word.Table table = document.Tables[1];
            Assert.Equal("$1200\r\a", table.Cell(2, 2).Range.Text);
            // The amount column is left to fit its currency; the text column keeps its width.
            Word.Column[] columns = table.Columns.Cast<Word.Column>().ToArray();
            Assert.Equal(Word.WdPreferredWidthType.wdPreferredWidthPoints, columns[0].PreferredWidthType);
            Assert.Equal(Word.WdPreferredWidthType.wdPreferredWidthAuto, columns[1].PreferredWidthType);
            // The chart takes the placeholder's place and size (576 px wide at half height, in points).
            Word.InlineShape chart = document.InlineShapes.Cast<Word.InlineShape>().Single();
            Assert.Equal(new[] { 432f, 216f }, new[] { chart.Width, chart.Height });
            Assert.Equal(0, document.Shapes.Count);
        }
    }
}
