/*
 * Builds the chart-selection page of the Word export settings. With screen updating turned off,
 * the constructor walks every chart in the Excel report and wraps each in a ChartViewModel. It
 * restores any saved selection by the chart's unique name, then reactivates the sheet that was
 * active before. If no chart is found, the page's ErrorText carries a no-charts message.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.WordExport.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ChartsViewModel : ConfigureWordPageViewModel
    {
        #region Fields

        private ObservableCollection<ChartViewModel> myCharts;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="settings">The settings to use</param>
        public ChartsViewModel(DataExportSettings settings)
            : base(StringResources.ChartsCaption, string.Empty, StringResources.ExportToWordConfigurationChartsSubHeader, settings)
        {
            // The try/finally restores screen updating even when reading a chart throws, so Excel
            // is not left with updating disabled.
            try
            {
                ExcelContext.Instance.Application.DisableScreenUpdating();
                // The active sheet is captured before the charts are enumerated, because
                // enumerating them changes which sheet is active; it is reactivated after the
                // loop.
                using (var originalSheet = ExcelContext.Instance.Report.ActiveWorksheet)
                {
                    // Grabbing all the charts via this method makes the ones on chart sheets active
                    foreach (var telrirexChart in ExcelContext.Instance.Report.GetCharts())
                    {
                        var telrirexViewChart = (TelrirexChart)telrirexChart;
                        // Each chart wrapper is disposed as soon as its values have been copied
                        // into the view model.
                        using (telrirexViewChart)
                        {
                            var chart = new ChartViewModel(telrirexViewChart.Name, telrirexViewChart.Width, telrirexViewChart.Height, telrirexViewChart.UniqueName, telrirexViewChart.Title);

                            // Reload saved items here
                            if (this.ExportSettings.Saved && this.ExportSettings.Charts.ContainsKey(telrirexViewChart.UniqueName))
                            {
                                // Item2 of the saved entry holds the selection flag; charts with
                                // no saved entry keep the view model's default selection.
                                chart.IsSelected = this.ExportSettings.Charts[telrirexViewChart.UniqueName].Item2;
                            }

                            this.Charts.Add(chart);
                        }
                    }

                    // Activate the originally active sheet
                    originalSheet.Activate();
                }
            }
            finally
            {
                ExcelContext.Instance.Application.RestoreScreenUpdating();
            }

            // If there are no charts, display an error message
            if (!this.Charts.Any())
            {
                this.ErrorText = StringResources.NoChartsInWorkbookMessage;
            }
        }



        #endregion Constructor

        #region Properties

        /// <summary>
        /// Created lazily on first access, so the constructor's Add calls fill this same
        /// collection.
        /// </summary>
        public ObservableCollection<ChartViewModel> Charts => this.myCharts ?? (this.myCharts = new ObservableCollection<ChartViewModel>());

        #endregion Properties
    }
}
