using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using GartaDex;
using Telrirex;
using Telrirex.AI;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Functions;
using Telrirex.Licensing.Shared;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Backend.Tests.AddIn
{
    /// <summary>
    /// The add-in as Excel-DNA starts it and Excel asks its ribbon. Excel-DNA makes ExcelDnaRibbon,
    /// whose constructor runs JetAddIn.Init; under Mono that stops at once at JetTools, whose
    /// fields hold WPF windows (Mono has no WPF). Mono then compiles the ribbon's callbacks with
    /// the calls into JetTools left failing, so the commands that don't reach it run. The tests
    /// take the steps of Init that Mono loads, through JetAddIn's own members (its constructor,
    /// RegisterMediatorFunctions, the licence and data source reload, AIAuthorAssist.Init,
    /// LoadRibbon), and call the ribbon's callbacks as Excel does. The licence check is the real
    /// one; the activation server is out of reach here, so without a token nothing is licensed.
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class AddInHostTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private class Ribbon : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string id) { }
        }

        private class Control : IRibbonControl
        {
            public string Id { get; set; }
            public object Context => null;
            public string Tag { get; set; }
        }

        private readonly ExcelDnaRibbon myRibbon;
        private readonly List<XElement> myControls;
        private readonly JetWorksheet mySheet;

        public AddInHostTests()
        {
            ExcelDnaUtil.Application = new Excel.ApplicationClass();
            Assert.Contains("PresentationFramework", Record.Exception(() => new ExcelDnaRibbon()).Message);
            ExcelContext.Init((Excel.Application)ExcelDnaUtil.Application);
            ExcelThreadUtility.SetMainThread();
            mySheet = ExcelContext.Instance.Application.AddWorkbook().ActiveWorksheet;
            File.Delete(Path.Combine(EnvironmentUtility.ApplicationDataPath, "Activation.token"));
            File.Delete(Path.Combine(EnvironmentUtility.LocalApplicationDataPath, "Activation.token"));

            var addIn = (JetAddIn)Activator.CreateInstance(typeof(JetAddIn), true);
            typeof(JetAddIn).GetProperty(nameof(JetAddIn.Instance)).SetValue(null, addIn);
            typeof(JetAddIn).GetMethod("RegisterMediatorFunctions", Private).Invoke(addIn, null);
            ActivationTokenManager.Instance.Initialize(new BelroTiaProfessionalProduct(Environment.UserName));
            LicenseManager.Instance.Reset();
            JetDataSourceSettings.DataSources.Reload();
            AIAuthorAssist.Init();
            addIn.LoadRibbon(new Ribbon());

            // The ribbon object, its constructor being the Init above.
            myRibbon = (ExcelDnaRibbon)FormatterServices.GetUninitializedObject(typeof(ExcelDnaRibbon));
            myControls = XDocument.Parse(myRibbon.GetCustomUI("Microsoft.Excel.Workbook")).Descendants().Where(e => e.Attribute("tag") != null).ToList();
        }

        public void Dispose() => Mediator.Instance.Clear();

        private Control Find(string tag) => myControls.Where(e => (string)e.Attribute("tag") == tag).Select(e => new Control { Id = (string)e.Attribute("id"), Tag = tag }).Single();

        [Fact]
        public void Without_a_licence_the_ribbon_offers_settings_and_activation_but_no_design()
        {
            Assert.False(myRibbon.ControlGetEnabled(Find("Design")));
            Assert.False(myRibbon.ControlGetEnabled(Find("Unlock")));
            Assert.True(myRibbon.ControlGetEnabled(Find("LicenseActivation")));
            Assert.True(myRibbon.ControlGetEnabled(Find("ApplicationSettings")));
        }

        /// <summary>
        /// The image callback ends in OLE's OleCreatePictureIndirect (Windows), reached through
        /// stdole.IPictureDisp, whose embedded copy Mono can't match to the real one: the test reads
        /// the bitmaps through GetImage, the step before. Where the callback shows another image
        /// than the control's own, the default one is named here.
        /// </summary>
        [Fact]
        public void Every_ribbon_image_is_embedded_under_the_name_GetImage_reads()
        {
            var shown = new Dictionary<string, string>
            {
                ["SplitRunLarge"] = "RunLarge", ["JfxLarge"] = "JfxNlLarge", ["ExportToWordLarge"] = "ConfigureWordExportLarge",
                ["OpenLineos"] = "LineosDocAssist", ["ConfigureReportAssist"] = "LineosDocAssist"
            };
            var getImage = typeof(ExcelDnaRibbon).GetMethod("GetImage", Private);
            foreach (var tag in myControls.Where(e => e.Attribute("getImage") != null).Select(e => (string)e.Attribute("tag")).Concat(new[] { "GoToDesign", "GenerateWordLarge", "SharedDataSourceSettings" }))
            {
                using (var image = (Bitmap)getImage.Invoke(myRibbon, new object[] { shown.TryGetValue(tag, out var name) ? name : tag }))
                {
                    Assert.Equal(32, image.Width);
                }
            }
        }

        [Fact]
        public void The_assistant_pane_made_at_start_is_shown_and_hidden_by_its_ribbon_button()
        {
            Assert.True(AiAssistManager.HasAIPaneBeenInitialized());
            Assert.False(AiAssistManager.IsAIPaneVisible());

            myRibbon.ButtonClick(Find("LineosDocAssist"));
            Assert.True(AiAssistManager.IsAIPaneVisible());
            myRibbon.ButtonClick(Find("LineosDocAssist"));
            Assert.False(AiAssistManager.IsAIPaneVisible());
        }

        /// <summary>
        /// Quote (local, or global inside the Local tag) turns the active cell's formula into its
        /// text; Unquote turns that text back into the formula, which computes again.
        /// </summary>
        [Fact]
        public void The_Unquote_button_turns_a_quoted_formula_back_into_a_working_formula()
        {
            var cell = mySheet.Cell(3, 2);
            cell.Activate();
            foreach (var quote in new[] { "QuoteMenu", "QuoteGlobal" })
            {
                cell.Formula = "=\"North\"";
                myRibbon.ButtonClick(Find(quote));
                Assert.Equal(quote == "QuoteGlobal" ? "=Local(\"North\")" : "=\"North\"", cell.Value);

                myRibbon.ButtonClick(Find("Unquote"));
                Assert.Equal("=\"North\"", cell.FormulaString);
                Assert.Equal("North", cell.Value);
            }
        }

        /// <summary>
        /// ReportManager's constructor hands ProgressManager (WPF) to the batch run, so the test
        /// makes the object without it and calls the step that expands one NL("Table") cell.
        /// Fetching the table's records needs a data source and reports progress (WPF): this
        /// function has fetched none, so the step ends after the check of the sheet's names.
        /// </summary>
        [Fact]
        public void An_NL_table_expands_beside_an_absolute_name_and_stops_at_a_relative_one()
        {
            var reportManager = FormatterServices.GetUninitializedObject(typeof(ReportManager));
            var table = JetFunctionFactory.CreateFunction(JetFunctionNames.NL, new object[] { "Table", "Customer" });
            Action expand = () =>
            {
                try
                {
                    typeof(ReportManager).GetMethod("ExpandTableCell", Private).Invoke(reportManager, new object[] { mySheet, mySheet.Cell(5, 1), table, false });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            };
            mySheet.Names.Add("Total", mySheet.Cell(2, 3), AddressMode.Absolute);
            expand();

            mySheet.Names.Add("Rate", mySheet.Cell(2, 4), AddressMode.Relative);
            Assert.Equal(GartaDex.Resources.StringResources.RelativeCellReferencesWithNLTableNotAllowedMessage, Assert.Throws<BelroTiaException>(expand).Message);
        }
    }
}
