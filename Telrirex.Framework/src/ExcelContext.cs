/*
 * Keeps one process-wide context over an Excel application and the workbook treated as the report,
 * caching its name, design-mode flag and window handle. One of three Init overloads sets the
 * static Instance. Only the Interop overload subscribes to workbook open, activate and closing
 * events, which then repoint the report. The report and design-mode flag are cached lazily and
 * reset when the report changes or closes. Dispose unhooks the events, disposes the report,
 * application and event wrapper, and clears Instance.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Linq;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Telrirex.Framework
{
  partial class ExcelContext : IExcelContext, IDisposable
  {
    public static ExcelContext Instance { get; private set; }
    public IJetWorksheetCollection ReplicationWorksheets => Report.ReportSheets;
    public JetWorkbook Report
    {
      get
      {
        // The active workbook is fetched lazily and only on the main thread, so off that thread a
        // null report stays null; the design-mode cache is filled at the same moment so both come
        // from the same workbook.
        if (myReport is null && ExcelThreadUtility.IsMainThread)
        {
          myReport = Application.ActiveWorkbook;
          myInDesignMode = myReport?.InDesignMode;
        }
        return myReport;
      }
      private set => myReport = value;
    }

    private bool Disposed { get; set; }

    JetWorkbook myReport;
    bool? myInDesignMode;
    bool? myRequestNoCalcDesignMode;
    FunctionLiterals myLiterals;
    ExcelEvaluator myEvaluator;

    public bool InDesignMode
    {
      get
      {
        // When nothing is cached, the value falls back to the report's flag, or true if there is
        // no report.
        if (!myInDesignMode.HasValue)
        {
          myInDesignMode = Report?.InDesignMode ?? true;
        }
        return myInDesignMode.Value;
      }
      set
      {
        // The value is written through to the workbook only when it changes, and the setter needs
        // a non-null Report.
        if (myInDesignMode != value)
        {
          myInDesignMode = value;
          Report.InDesignMode = value;
        }
      }
    }

    /// <summary>
    /// This defaults to false on first read and, unlike InDesignMode, is never pushed to the
    /// workbook.
    /// </summary>
    public bool RequestNoCalcDesignMode
    {
      get
      {
        if (!myRequestNoCalcDesignMode.HasValue)
        {
          myRequestNoCalcDesignMode = false;
        }
        return myRequestNoCalcDesignMode.Value;
      }
      set
      {
        if (!myRequestNoCalcDesignMode.HasValue || myRequestNoCalcDesignMode != value)
        {
          myRequestNoCalcDesignMode = value;
        }
      }
    }

    public bool IsBusy { get; set; }
    public nint Handle { get; private set; }
    public FunctionLiterals FunctionLiterals => myLiterals ??= Application?.FunctionLiterals;

    public ExcelEvaluator Evaluator => myEvaluator ??= Application?.Evaluator;

    public string ReportName { get; private set; }
    public bool IsLookupFilter { get; set; }

    private ExcelContext(Application application)
    {
      Application = new ExcelApplication(application, true);
      ExcelApplicationEvents = new ExcelApplicationEvents(Application, application);
      Application.DisableCancelKey();
      Handle = Application.Handle;
      ReportName = Report?.Name;
      // Only this constructor hooks workbook events; with the other two, the report changes only
      // through CloseReport.
      Application.WorkbookOpen += Application_WorkbookOpen;
      Application.WorkbookActivate += Application_WorkbookActivate;
      Application.WorkbookClosing += Application_WorkbookClosing;
    }

    /// <summary>
    /// The literals and evaluator are supplied directly, so their lazy getters never consult
    /// Application.
    /// </summary>
    private ExcelContext(FunctionLiterals literals, ExcelEvaluator evaluator)
    {
      myLiterals = literals;
      myEvaluator = evaluator;
    }

    private ExcelContext(ExcelApplication application)
      => Application = application;

    public static void Init(Application application)
    {
      Instance = new ExcelContext(application);
    }

    public static void Init(FunctionLiterals literals, ExcelEvaluator evaluator)
    {
      Instance = new ExcelContext(literals, evaluator);
    }

    public static void Init(ExcelApplication application)
    {
      // Report is taken from the active workbook at construction instead of lazily, and its name
      // is cached straight after.
      Instance = new ExcelContext(application)
      {
        Report = application.ActiveWorkbook
      };
      Instance.ReportName = Instance.Report?.Name;
    }

    public void CloseReport()
    {
      var oldReport = Report;
      // Another workbook must be active before the old one closes: with a count of 1 a new
      // workbook is added, otherwise an existing non-active one becomes the report.
      Report = Application.WorkbookCount == 1
        ? Application.AddWorkbook(null)
        : Application.GetNonActiveWorkbook();
      Report.Activate();
      // Clearing the cache makes the next InDesignMode read come from the new report.
      myInDesignMode = null;
      oldReport.Close(); // close without save
      Handle = Application.Handle;
    }

    public void CheckReportProtection()
    {
      CheckWorkbookProtection();
      CheckWorksheetProtection();
    }

    public void CheckWorkbookProtection()
    {
      if (Report.IsProtected)
      {
        throw new BelroTiaException(StringResources.WorkbookProtectedMessage);
      }
    }

    public void SetPivotTableMaxDrillthroughLimit()
    {
      // This maps each cube source's name to its drilldown limit; ToDictionary throws if two cube
      // sources share a name.
      var limits = JetDataSourceSettings.DataSources
        .Where(ds => ds.Type == DataSourceType.Cube)
        .Cast<CubeDataSourceInfo>()
        .ToDictionary(info => info.Name, info => (int)info.PivotTableDrilldownLimit);
      Report.SetPivotTableMaxDrillthroughLimit(limits);
    }

    public void CacheReportName()
    {
      // Off the main thread, the previously cached name is kept.
      if (ExcelThreadUtility.IsMainThread)
      {
        ReportName = Report.Name;
      }
    }

    private void CheckWorksheetProtection()
    {
      using var worksheet = Application.ActiveWorksheet;
      {
        if (worksheet.IsProtected)
        {
          throw new BelroTiaException(StringResources.WorksheetProtectedMessage);
        }
      }
    }

    public IJetWorksheet GetReplicationFormulaSheet(IJetWorksheet sheet, FormulaSheetType sheetType)
      => Report.GetFormulaSheet(sheet, sheetType);

    private void UpdateWorkbookLinks(JetWorkbook workbook)
    {
      // Alerts and events are suppressed so the replacements and link breaks raise no prompts or
      // re-entrant handlers; finally restores both, in reverse order, even if a step throws.
      Application.DisableAlerts();
      Application.DisableEvents();
      try
      {
        var links = workbook.GetJetXlamLinks();
        foreach (var link in links)
        {
          JetLogger.Instance.Log(() => link);
          using (var sheets = workbook.Worksheets)
          {
            foreach (var sheet in sheets)
            {
              using (sheet)
              using (var cells = sheet.Cells)
              {
                // Every cell on every sheet loses the quoted link prefix, e.g. 'x'!Name becomes
                // Name, before that link is broken.
                cells.ReplaceAll($"'{link}'!", string.Empty);
              }
            }
          }

          workbook.BreakLink(link);
        }
      }
      finally
      {
        Application.RestoreEvents();
        Application.RestoreAlerts();
      }
    }

    private void Application_WorkbookClosing(object sender, WorkbookClosingEventArgs e)
    {
      // A cancelled close leaves the report in place; otherwise the next Report read fetches the
      // active workbook again on the main thread.
      if (!e.Cancel)
      {
        Report = null;
      }
    }

    private void Application_WorkbookActivate(object sender, WorkbookEventArgs e)
    {
      Report = e.Workbook;
      ReportName = Report.Name;
      // This goes through the setter, which writes back to the workbook only when the cached value
      // differs.
      InDesignMode = e.Workbook.InDesignMode;
      Handle = Application.Handle;
    }

    private void Application_WorkbookOpen(object sender, WorkbookEventArgs e)
    {
      Report = e.Workbook;
      ReportName = Report.Name;
      InDesignMode = e.Workbook.InDesignMode;
      Handle = Application.Handle;
      // Link cleanup runs only when a workbook opens, not when one is activated.
      UpdateWorkbookLinks(e.Workbook);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The Disposed guard turns repeated Dispose calls into no-ops.
      if (!Disposed)
      {
        if (disposing)
        {
          // The field is used rather than Report, so disposing never triggers a lazy fetch of the
          // active workbook.
          if (myReport is not null)
          {
            myReport.Dispose();
            myReport = null;
            myInDesignMode = null;
          }

          if (Application is not null)
          {
            Application.WorkbookActivate -= Application_WorkbookActivate;
            Application.WorkbookClosing -= Application_WorkbookClosing;
            Application.WorkbookOpen -= Application_WorkbookOpen;
            Application.Dispose();
          }

          ExcelApplicationEvents?.Dispose();
          myEvaluator = null;
          myLiterals = null;
          // Instance is cleared, so Init must run again before the context is used.
          Instance = null;
        }
        Disposed = true;
      }
    }
  }
}
