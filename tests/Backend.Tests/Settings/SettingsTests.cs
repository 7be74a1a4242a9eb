/*
 * Checks that the performance and ribbon-items settings pages write through to the JetSettings
 * singleton and pick up its changes. Each test begins and ends with the settings file deleted and
 * the singleton reloaded, so no saved value leaks between tests. The shared collection keeps these
 * tests from running in parallel with others that use the same file.
 */
using System.IO;
using System.Linq;
using TalbeTia;
using Telrirex.Settings.ViewModels;
using Xunit;

namespace Backend.Tests.Settings
{
    [Collection("JetSettings")]
    public class SettingsPageTests : System.IDisposable
    {
        public SettingsPageTests()
        {
            File.Delete(JetSettings.GetSettingsFilePath());
            JetSettings.Instance.Reload();
        }

        public void Dispose()
        {
            File.Delete(JetSettings.GetSettingsFilePath());
            JetSettings.Instance.Reload();
        }

        [Fact]
        public void TurningOnNoCalculationIsSavedAndMarkedAsChanged()
        {
            var page = new PerformanceViewModel();
            var raised = new System.Collections.Generic.List<string>();
            page.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Turning the value on must set NoCalcValueChanged and also raise a change for
            // WarningVisibility, which is a property other than the one assigned.
            page.EnableNoCalcAsDefault = true;

            Assert.True(JetSettings.Instance.NoCalcValueChanged);
            Assert.Contains("WarningVisibility", raised);
            // Saving and then reloading shows the value reached the file, because the fresh page
            // reads it from the reloaded singleton.
            JetSettings.Instance.Save();
            JetSettings.Instance.Reload();
            Assert.True(new PerformanceViewModel().EnableNoCalcAsDefault);
        }

        [Fact]
        public void SettingTheSameValueChangesNothing()
        {
            var page = new PerformanceViewModel();
            var raised = 0;
            page.PropertyChanged += (sender, e) => raised++;

            // Assigning the current value must raise no event and must leave NoCalcValueChanged
            // false.
            page.EnableNoCalcAsDefault = page.EnableNoCalcAsDefault;

            Assert.Equal(0, raised);
            Assert.False(JetSettings.Instance.NoCalcValueChanged);
        }

        [Fact]
        public void AnImportedHiddenItemShowsHiddenOnceTheRibbonItemsPageIsRefreshed()
        {
            var exported = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                JetSettings.Instance.HideRibbonItem(RibbonItems.Drilldown);
                JetSettings.Instance.Export(exported);
                // The file was exported while Drilldown was hidden, and Drilldown is shown again
                // before the page is built. The page therefore starts out visible and only shows
                // the imported hidden state after Refresh.
                JetSettings.Instance.ShowRibbonItem(RibbonItems.Drilldown);
                var page = new RibbonItemsViewModel();

                JetSettings.Instance.Import(exported);
                page.Refresh();

                Assert.False(JetSettings.Instance.IsRibbonItemVisible(RibbonItems.Drilldown));
                Assert.False(page.RibbonItemGroups.SelectMany(g => g.RibbonItems).Single(i => i.RibbonItem == RibbonItems.Drilldown).IsVisible);
            }
            finally
            {
                // The export goes to the temp folder under a random name and is deleted even when
                // an assertion fails.
                File.Delete(exported);
            }
        }
    }
}
