/*
 * Wraps an Excel interop ChartObject to expose its name, title and size and to copy it to the
 * clipboard. Each call releases the intermediate COM objects it obtains (Chart, ChartTitle,
 * ChartArea) in a finally block. The wrapped ChartObject itself is released once, on Dispose or
 * finalization. Copy first copies the chart area and falls back to a printer-appearance picture if
 * that throws, while CopyPicture goes straight to the picture.
 */
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Excel
{
    public class TelrirexChart : ITelrirexChart, IDisposable
    {
        public string Name
        {
            get { return ChartObject.Name; }
        }

        public string Title
        {
            get
            {
                // Any failure while reading the title is swallowed and yields an empty string.
                string title = string.Empty;
                Chart chart = null;
                ChartTitle chartTitle = null;
                try
                {
                    chart = ChartObject.Chart;
                    chartTitle = chart.ChartTitle;
                    title = chartTitle.Text;
                }
                catch
                {
                }
                finally
                {
                    // Released in reverse order of acquisition, and only the objects actually
                    // obtained before a failure.
                    if (chartTitle != null)
                    {
                        Marshal.ReleaseComObject(chartTitle);
                    }

                    if (chart != null)
                    {
                        Marshal.ReleaseComObject(chart);
                    }
                }

                return title;
            }
        }

        /// <summary>
        /// Read once from the inner Chart at construction, so later reads do not query Excel again.
        /// </summary>
        public string UniqueName { get; private set; }

        public double Width
        {
            get
            {
                return ChartObject.Width;
            }
        }

        public double Height
        {
            get
            {
                return ChartObject.Height;
            }
        }

        private ChartObject ChartObject { get; }
        /// <summary>
        /// Lets Dispose run more than once while releasing the ChartObject only the first time.
        /// </summary>
        private bool Disposed { get; set; }

        public TelrirexChart(ChartObject chartObject)
        {
            ChartObject = chartObject ?? throw new ArgumentNullException(nameof(chartObject));
            // This is due to Charts causing Excel to lock upon Charts.Name used to get
            // the meta data. Use this unique identifier seems to work w/o locking up the Excel.
            UniqueName = chartObject.Chart.Name;
        }

        public void Copy()
        {
            Chart chart = null;
            ChartArea chartArea = null;
            try
            {
                chart = ChartObject.Chart;
                chartArea = chart.ChartArea;
                chartArea.Copy();
                return;
            }
            catch (Exception ex)
            {
                // A failure of the chart-area copy is logged and not passed on; only a failure of
                // the picture fallback reaches the caller.
                TelrirexLogger.Instance.Log(ex);
                try
                {
                    // fall back to copying the chart as a picture
                    ChartObject.CopyPicture(XlPictureAppearance.xlPrinter, XlCopyPictureFormat.xlPicture);
                }
                catch (Exception ex2)
                {
                    TelrirexLogger.Instance.Log(ex2);
                    throw ex2;
                }
            }
            finally
            {
                if (chartArea != null)
                {
                    Marshal.ReleaseComObject(chartArea);
                }

                if (chart != null)
                {
                    Marshal.ReleaseComObject(chart);
                }
            }
        }

        public void CopyPicture()
        {
            Chart chart = null;
            ChartArea chartArea = null;
            try
            {
                chart = ChartObject.Chart;
                chartArea = chart.ChartArea;
                // Copies a printer-appearance picture of the chart object; any failure is logged
                // and rethrown.
                ChartObject.CopyPicture(XlPictureAppearance.xlPrinter, XlCopyPictureFormat.xlPicture);
                return;
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                throw ex;
            }
            finally
            {
                if (chartArea != null)
                {
                    Marshal.ReleaseComObject(chartArea);
                }

                if (chart != null)
                {
                    Marshal.ReleaseComObject(chart);
                }
            }
        }

        /// <summary>
        /// Releases the ChartObject on both the Dispose and finalizer paths; Disposed makes the
        /// release happen once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (ChartObject != null)
                {
                    Marshal.ReleaseComObject(ChartObject);
                }
                Disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after the release keeps the finalizer from calling
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }

        ~TelrirexChart()
        {
            Dispose(false);
        }
    }
}
