/*
 * Supplies the Excel ribbon for the add-in and answers its callbacks. The constructor hands
 * Excel's Application object to JetAddIn, and GetCustomUI returns the ribbon XML from an embedded
 * resource. State callbacks for enabled, visible, caption, tooltip, keytip, pressed and image are
 * keyed by the control's Tag and answered by JetAddIn, its JetRibbon, settings or ExcelContext.
 * Click callbacks queue their work onto Excel's macro context and set
 * ExcelThreadUtility.IsMainThreadBlocked around the JetMenu call. Images are embedded PNGs, loaded
 * by tag name and turned into OLE IPictureDisp objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using ExcelDna.Integration.Extensibility;
using GartaDex;
using Telrirex.Excel;
using stdole;
using Telrirex.Functions;
using Telrirex.Framework;
using TalbeTia;
using Telrirex.Data;

namespace Telrirex
{
    /// <summary>
    /// Excel-DNA ribbon that forwards the ribbon callbacks to JetAddIn.
    /// </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    [Guid("7a673058-3e4b-4149-8b28-91feaafc507d")]
    [ProgId("ELMEVIO.BelroTia.ExcelAddin")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ExcelDnaRibbon : ExcelRibbon
    {
        #region Constructors

        public ExcelDnaRibbon()
        {
            // ExcelDnaUtil.Application is cast to the interop Application type that Init takes.
            // This runs when the ribbon object is created, before the ribbon invokes any of the
            // callbacks below.
            JetAddIn.Init((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application);
        }

        #endregion

        #region ICustomUI members

        /// <summary>
        /// Reads our ribbon XML from the embedded resource
        /// </summary>
        public override string GetCustomUI(string ribbonID)
        {
            // The resource name is fixed. If it is not found, GetManifestResourceStream returns
            // null and the StreamReader constructor throws.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jet.AddinXml.xml"))
            {
                StreamReader reader = new StreamReader(s);
                return reader.ReadToEnd();
            }
        }
        #endregion

        public override void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            // Drilldown buttons are removed only when the user closes the add-in. A COMException
            // from Excel is swallowed so that the shutdown steps below still run.
            if (removeMode == ext_DisconnectMode.ext_dm_UserClosed)
            {
                try
                {
                    ExcelContext.Instance.Report?.RemoveDrilldownButtons();
                }
                catch (COMException) { }
            }
            // The add-in is closed on user close or host shutdown, and not for any other
            // disconnect mode.
            if (removeMode == ext_DisconnectMode.ext_dm_UserClosed || removeMode == ext_DisconnectMode.ext_dm_HostShutdown)
            {
                JetAddIn.Instance.Close();
            }
            base.OnDisconnection(removeMode, ref custom);
        }

        public void RibbonLoaded(Telrirex.Excel.IRibbonUI ribbon)
        {
            JetAddIn.Instance.LoadRibbon(ribbon);
        }

        public void ButtonClick(IRibbonControl control)
        {
            // QueueAsMacro returns at once and runs the body later on Excel's main thread in a
            // macro context. The finally block clears the blocked flag even when JetMenu throws,
            // so the flag cannot stay set after a failed command.
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                JetLogger.Instance.Log(() => "Blocking main thread.");
                ExcelThreadUtility.IsMainThreadBlocked = true;
                try
                {
                    ExcelDnaFunctions.JetMenu(control.Tag);

                }
                finally
                {
                    ExcelThreadUtility.IsMainThreadBlocked = false;
                    JetLogger.Instance.Log(() => "Unblocking main thread.");
                }
            });
        }

        public void ToggleButtonClick(IRibbonControl control, bool pressed)
        {
            // Same as ButtonClick. The pressed argument is not used, and a toggle's state is read
            // back later through ControlGetPressed.
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                JetLogger.Instance.Log(() => "Blocking main thread.");
                ExcelThreadUtility.IsMainThreadBlocked = true;
                try
                {
                    ExcelDnaFunctions.JetMenu(control.Tag);

                }
                finally
                {
                    ExcelThreadUtility.IsMainThreadBlocked = false;
                    JetLogger.Instance.Log(() => "Unblocking main thread.");
                }
            });
        }

        public bool ControlGetEnabled(IRibbonControl control)
        {
            return JetAddIn.Instance.GetControlEnabled(control.Tag);
        }

        public bool ControlGetVisible(IRibbonControl control)
        {
            return JetAddIn.Instance.GetControlVisible(control.Tag);
        }

        public bool TabGetVisible(IRibbonControl control)
        {
            // The control argument is ignored, and the tab's visibility is always looked up under
            // the fixed key "Tab".
            return JetAddIn.Instance.GetControlVisible("Tab");
        }

        public string ControlGetCaption(IRibbonControl control)
        {
            return JetAddIn.Instance.GetControlCaption(control.Tag);
        }

        public bool ControlGetPressed(IRibbonControl control)
        {
            // The pressed state also depends on whether the workbook context is in design mode.
            return JetAddIn.Instance.JetRibbon.GetToggleButtonPressed(control.Tag, ExcelContext.Instance.InDesignMode);
        }

        public string ControlGetTooltip(IRibbonControl control)
        {
            return JetAddIn.Instance.GetControlToolTip(control.Tag);
        }

        public string ControlGetSupertip(IRibbonControl control)
        {
            return JetAddIn.Instance.GetControlSuperTip(control.Tag);
        }

        public string ControlGetKeytip(IRibbonControl control)
        {
            return JetAddIn.Instance.JetRibbon.GetControlKeytip(control.Tag);
        }

        /// <summary>
        /// Gets the image to be displayed by the tag
        /// </summary>
        public IPictureDisp ControlGetImage(IRibbonControl control)
        {
            // The call is made only when ExcelContext has an Application.
            ExcelContext.Instance.Application?.DisableCancelKey();
            // In design mode the "Design" and "DesignLarge" tags skip these branches and fall
            // through to the image named after the tag itself.
            if (control.Tag == "Design" && !ExcelContext.Instance.InDesignMode)
            {
                return GetControlImage("GoToDesign");
            }
            else if (control.Tag == "DesignLarge" && !ExcelContext.Instance.InDesignMode)
            {
                if (JetAddIn.Instance.LastGoToDesignType != GoToDesignType.GoToDesign) return GetControlImage("DesignLarge");
                else return GetControlImage("GoToDesign");
            }
            else if (control.Tag == "SplitRunLarge")
            {
                // Both the last run type and the ribbon item's visibility must match. For example,
                // LastRunType RunInBackground with that ribbon item hidden gives "RunLarge".
                if (JetAddIn.Instance.LastRunType == Telemetry.Models.RunType.RunInBackground && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunInBackground))
                {
                    return GetControlImage("RunInBackgroundLarge");
                }
                else if (JetAddIn.Instance.LastRunType == Telemetry.Models.RunType.Refresh && JetSettings.Instance.IsRibbonItemVisible(RibbonItems.RunFromCache))
                {
                    return GetControlImage("RunFromCacheLarge");
                }
                else
                    return GetControlImage("RunLarge");
            }
            else if (control.Tag == "JfxLarge")
            {
                // A null SelectedJetFunction falls back to LastUsedFunction. A value outside the
                // four cases leaves the switch and reaches the final fallback, which loads
                // "JfxLarge".
                switch (JetAddIn.Instance.SelectedJetFunction ?? JetAddIn.Instance.LastUsedFunction)
                {
                    case JetFunctionNames.NL:
                        return GetControlImage("JfxNlLarge");
                    case JetFunctionNames.GL:
                        return GetControlImage("JfxGlLarge");
                    case JetFunctionNames.NF:
                        return GetControlImage("JfxNfLarge");
                    case JetFunctionNames.NP:
                        return GetControlImage("JfxNpLarge");
                }
            }
            else if (control.Tag == "ExportToWordLarge")
            {
                // Any value other than the two cases drops to the final fallback, which loads
                // "ExportToWordLarge".
                switch (JetAddIn.Instance.LastUsedExportToWord)
                {
                    case ExportToWord.ConfigureWord:
                        return GetControlImage("ConfigureWordExportLarge");
                    case ExportToWord.GenerateWord:
                        return GetControlImage("GenerateWordLarge");
                }
            }

            else if (control.Tag == "OpenLineos" || control.Tag == "ConfigureReportAssist")
            {
                return GetControlImage("LineosDocAssist");
            }
            else if (control.Tag == "DataSourceSettings" && JetSettings.Instance.UseCentralizedSettings)
            {
                return GetControlImage("SharedDataSourceSettings");
            }
            // Every tag not remapped above is used directly as the image name, so each such tag
            // needs a matching embedded PNG.
            return GetControlImage(control.Tag);
        }

        public string GetDataSourceContent(IRibbonControl control)
        {
            return JetAddIn.Instance.JetRibbon.GetDataSourceMenuContent(JetDataSourceSettings.DataSources.GetNames(true));
        }

        public string GetCompanyContent(IRibbonControl control)
        {
            return JetAddIn.Instance.JetRibbon.GetCompanyMenuContent(GetCompanies());
        }

        public bool DataSourceGetPressed(IRibbonControl control)
        {
            // Item Tags hold data source names. The item whose Tag equals the default source's
            // name, case-sensitively, shows as pressed.
            return control.Tag.Equals(JetDataSourceSettings.DataSources.Default.Name);
        }

        public bool CompanyGetPressed(IRibbonControl control)
        {
            // If DefaultCompany is null, Equals returns false and no company item shows as
            // pressed.
            return control.Tag.Equals((string)JetDataSourceSettings.DataSources.Default.DefaultCompany);

        }

        public void DataSourceClick(IRibbonControl control, bool pressed)
        {
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                ExcelThreadUtility.IsMainThreadBlocked = true;
                try
                {
                    // The clicked Tag is stored on JetRibbon before the generic "DataSource" menu
                    // command runs. Unlike ButtonClick, this path writes no log entries.
                    JetAddIn.Instance.JetRibbon.SelectedDataSource = control.Tag;
                    ExcelDnaFunctions.JetMenu("DataSource");
                }
                finally
                {
                    ExcelThreadUtility.IsMainThreadBlocked = false;
                }
            });
        }

        public void CompanyClick(IRibbonControl control, bool pressed)
        {
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                ExcelThreadUtility.IsMainThreadBlocked = true;
                try
                {
                    // The clicked company Tag is stored on JetRibbon before the generic "Company"
                    // menu command runs.
                    JetAddIn.Instance.JetRibbon.SelectedCompany = control.Tag;
                    ExcelDnaFunctions.JetMenu("Company");
                }
                finally
                {
                    ExcelThreadUtility.IsMainThreadBlocked = false;
                }
            });
        }
        #region Helper Methods


        /// <summary>
        /// Gets the image for the given control that is embedded in Jet
        /// </summary>
        private IPictureDisp GetControlImage(string tag)
        {
            // GetImage throws if no PNG is embedded for the tag, so the ribbon gets no picture for
            // that control.
            var bitmap = GetImage(tag);
            var pictDesc = new WinApi.PictDesc(bitmap);

            Guid guid = WinApi.IPictureDispGuid;

            // WinApi wraps the OLE call. It is given the descriptor built from the bitmap and the
            // IPictureDisp interface id, and returns the picture object the ribbon displays.
            return WinApi.OleCreatePictureIndirect(pictDesc, ref guid, true);
        }

        /// <summary>
        /// Gets the embedded image to be used by the ribbon
        /// </summary>
        private Bitmap GetImage(string tag)
        {
            // The resource name is built from the tag. For example, tag "RunLarge" gives
            // "Jet.Resources.RibbonImages.RunLarge.png".
            var builder = new StringBuilder("Jet.Resources.RibbonImages.");
            builder.Append(tag);
            builder.Append(".png");
            // A missing resource yields a null stream, and the Bitmap constructor then throws.
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(builder.ToString()));
        }

        private List<string> GetCompanies()
        {
            JetLogger.Instance.Log((Func<object>)null);
            IJetDataSource dataSource = null;
            var companies = new List<string>();
            var info = JetDataSourceSettings.DataSources.Default;
            // When the default source does not support companies, nothing is added and an empty
            // list is returned.
            if (info.SupportsCompanies)
            {
                try
                {
                    // Opening the source can fail. On a BelroTiaException the list falls back to
                    // the default company alone, and finally closes the source if it was opened.
                    dataSource = DataSourceManager.Instance.OpenDataSource(info.Name, false);
                    // Exception types other than BelroTiaException propagate to the ribbon after
                    // the finally block has run.
                    companies.AddRange(dataSource.GetCompanies());
                }
                catch (BelroTiaException)
                {
                    companies.Add((string)info.DefaultCompany);
                }
                finally
                {
                    dataSource?.Close();
                }

            }
            // Sorting is ordinal and ignores case. For example, "beta", "Alpha" becomes "Alpha",
            // "beta".
            companies.Sort(StringComparer.OrdinalIgnoreCase);
            return companies;

        }
        #endregion
    }
}
