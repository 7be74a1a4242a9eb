/*
 * Tests the Word add-in inside a real Word application that all tests of the class share through
 * the WordHost class fixture. WordHost builds the add-in with a mocked Office tools factory whose
 * task pane collection captures the control passed to Add, then creates the ribbon and loads it,
 * so tests can drive the ribbon and the pane directly. One test fills range and chart placeholders
 * from the clipboard. The other inserts text and a picture bound to a NAV XML part.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using GartaDex;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Word;
using Moq;
using Telrirex.Word;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Backend.Tests.WordAddIn
{
    /// <summary>
    /// Word with the add-in loaded, as Word and the Office tools runtime start it: one add-in a
    /// process, its ribbon loaded, its task pane kept as the runtime gets it.
    /// </summary>
    public class WordHost
    {
        public WordHost()
        {
            // Add stores the UserControl it is given as Pane and returns a mock pane. The factory
            // hands this collection out for any id and title when its first two arguments are
            // null.
            var panes = new Mock<CustomTaskPaneCollection>();
            panes.Setup(p => p.Add(It.IsAny<UserControl>(), It.IsAny<string>())).Callback<UserControl, string>((control, title) => Pane = (TaskPaneControl)control).Returns(Mock.Of<CustomTaskPane>());
            var factory = new Mock<ApplicationFactory>();
            factory.Setup(f => f.CreateCustomTaskPaneCollection(null, null, It.IsAny<string>(), It.IsAny<string>(), It.IsAny<object>())).Returns(panes.Object);
            // The ribbon object comes from the add-in and is then loaded with a mocked ribbon UI,
            // in the order Office uses.
            AddIn = new ThisAddIn(Application, factory.Object);
            Ribbon = (Ribbon)AddIn.CreateRibbonExtensibilityObject();
            Ribbon.Ribbon_Load(Mock.Of<IRibbonUI>());
        }

        /// <summary>
        /// Property initialisers run before the constructor body, so Application exists when
        /// ThisAddIn is built.
        /// </summary>
        public Word.Application Application { get; } = new Word.Application();
        public ThisAddIn AddIn { get; }
        internal Ribbon Ribbon { get; }
        internal TaskPaneControl Pane { get; private set; }
    }

    public class WordAddInTests : IClassFixture<WordHost>
    {
        private readonly WordHost myHost;

        public WordAddInTests(WordHost host) => myHost = host;

        /// <summary>
        /// The button the ribbon's menu XML offers first, as Office hands it to the callback.
        /// </summary>
        private static IRibbonControl FirstButton(string menu)
        {
            // Takes the first button element by local name, ignoring the namespace, and mocks a
            // control carrying its tag, as Office passes to OnAction.
            string tag = XDocument.Parse(menu).Descendants().First(e => e.Name.LocalName == "button").Attribute("tag").Value;
            return Mock.Of<IRibbonControl>(c => c.Tag == tag);
        }

        [Fact]
        public void Ribbon_places_a_range_and_a_chart_that_the_export_fills_with_a_table_and_the_chart_picture()
        {
            var settings = new DataExportSettings();
            settings.NamedRangeNames.Add("Sales");
            settings.SerializedCharts.Add(new ChartInfo("Sales by region", 0.5, "Chart 1"));
            // The settings file exists only while the document is created and is deleted in
            // finally. The menus used later are expected to offer the Sales range and Chart 1 that
            // it lists.
            Directory.CreateDirectory(Path.GetDirectoryName(WordUtility.WordExportSettingsFilePath));
            File.WriteAllText(WordUtility.WordExportSettingsFilePath, settings.ToString());
            var word = myHost.Application;
            var ribbon = myHost.Ribbon;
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
            // The controls are expected in document order, chart first, which is the reverse of
            // the order they were inserted.
            Assert.Equal(new[] { "Sales by region", "Sales" }, document.ContentControls.Cast<Word.ContentControl>().Select(c => c.Title));

            using (var jetDocument = new JetDocument(word.ActiveDocument))
            {
                // The clipboard is a static property: a two-dimensional array stands for copied
                // cells and a Bitmap for the chart picture. Each paste replaces its placeholder,
                // so no content controls remain.
                Word.ApplicationClass.Clipboard = new object[,] { { "Region", "Amount" }, { "North", "$1200" } };
                jetDocument.PasteContentControlData("Sales", true);
                Word.ApplicationClass.Clipboard = new Bitmap(300, 400);
                // The chart control is addressed by the JetTag followed by the chart's name.
                jetDocument.PasteContentControlChart(WordUtility.WordTags.JetTag + " Chart 1", true);
            }

            Assert.Equal(0, document.ContentControls.Count);
            Word.Table table = document.Tables[1];
            // Word ends a cell's range text with "\r\a", the end-of-cell marker.
            Assert.Equal("$1200\r\a", table.Cell(2, 2).Range.Text);
            // The amount column is left to fit its currency; the text column keeps its width.
            Word.Column[] columns = table.Columns.Cast<Word.Column>().ToArray();
            Assert.Equal(Word.WdPreferredWidthType.wdPreferredWidthPoints, columns[0].PreferredWidthType);
            Assert.Equal(Word.WdPreferredWidthType.wdPreferredWidthAuto, columns[1].PreferredWidthType);
            // The chart takes the placeholder's place and size (576 px wide at half height, in points).
            Word.InlineShape chart = document.InlineShapes.Cast<Word.InlineShape>().Single();
            // 576 px is 432 pt at 0.75 pt per pixel, and the chart's 0.5 ratio gives 216 pt. The
            // 300 × 400 bitmap's own size does not count.
            Assert.Equal(new[] { 432f, 216f }, new[] { chart.Width, chart.Height });
            // The picture must be inline and must not be added as a floating shape.
            Assert.Equal(0, document.Shapes.Count);
        }

        /// <summary>
        /// The pane raises its events as its Browse button (with the file's text) and its Insert
        /// button and menu (with the selected element) do.
        /// </summary>
        private static void Raise(TaskPaneControl pane, string onEvent, EventArgs e)
        {
            // Reflection calls the pane's non-public On… method with the event args, standing in
            // for the Browse and Insert clicks.
            typeof(TaskPaneControl).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pane, new object[] { e });
        }

        [Fact]
        public void Task_pane_attaches_a_NAV_part_and_puts_its_text_and_picture_bound_to_it_into_the_document()
        {
            string logo;
            using (var picture = new Bitmap(96, 48))
            using (var png = new MemoryStream())
            {
                picture.Save(png, ImageFormat.Png);
                // The logo is a 96 × 48 PNG, Base64-encoded as the text of the logo element.
                logo = Convert.ToBase64String(png.ToArray());
            }
            // The part's root holds one Header with a customer name, a company logo and one Line.
            string part = "<?xml version=\"1.0\" encoding=\"utf-16\"?><NavWordReportXmlPart xmlns=\"urn:microsoft-dynamics-nav/reports/Sales_Invoice/206/\">" +
                "<Header><Header_CustomerName>Acme Corp</Header_CustomerName><Header_CompanyLogo>" + logo + "</Header_CompanyLogo>" +
                "<Line><Line_Description>Bolt</Line_Description></Line></Header></NavWordReportXmlPart>";
            Word.Document document = myHost.Application.Documents.Add();

            // Loading the part fills the pane's Part. Its root's single child is Header, whose
            // children are looked up by display name.
            Raise(myHost.Pane, "OnXmlPartUpdated", new XmlPartUpdatedEventArgs(part));
            var header = myHost.Pane.Part.Root.Children.Single();
            Raise(myHost.Pane, "OnInsertContent", new InsertContentEventArgs(header.Children.Single(e => e.DisplayName == "Company Logo"), ContentType.Picture));
            Raise(myHost.Pane, "OnInsertContent", new InsertContentEventArgs(header.Children.Single(e => e.DisplayName == "Customer Name"), ContentType.Text));

            Word.ContentControl[] controls = document.ContentControls.Cast<Word.ContentControl>().ToArray();
            // The logo was inserted first, yet the controls come out as Customer Name then Company
            // Logo.
            Assert.Equal(new[] { "Customer Name", "Company Logo" }, controls.Select(c => c.Title));
            Assert.Equal("Acme Corp", controls[0].Range.Text);
            Word.InlineShape inserted = controls[1].Range.InlineShapes.Cast<Word.InlineShape>().Single();
            // 72 × 36 pt is the 96 × 48 pixel picture times 0.75, as at 96 pixels per inch.
            Assert.Equal(new[] { 72f, 36f }, new[] { inserted.Width, inserted.Height });
        }
    }
}
