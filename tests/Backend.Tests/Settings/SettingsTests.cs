using System.IO;
using TalbeTia;
using Telrirex.Settings.ViewModels;
using Xunit;

namespace Backend.Tests.Settings
{
    /// <summary>
    /// Tests sharing the settings file must not run in parallel.
    /// </summary>
    [Collection("JetSettings")]
    public class PerformancePageTests : System.IDisposable
    {
        /// <summary>
        /// Deleting the file and reloading before and after each test starts it from defaults and
        /// leaves no file behind.
        /// </summary>
        public PerformancePageTests()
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

            page.EnableNoCalcAsDefault = true;

            Assert.True(JetSettings.Instance.NoCalcValueChanged);
            Assert.Contains("WarningVisibility", raised);
            // Saving and reloading shows the value comes back from the file, not only from memory.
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

            // Assigning the current value must raise no PropertyChanged and must not mark the
            // setting as changed.
            page.EnableNoCalcAsDefault = page.EnableNoCalcAsDefault;

            Assert.Equal(0, raised);
            Assert.False(JetSettings.Instance.NoCalcValueChanged);
        }
    }
}
