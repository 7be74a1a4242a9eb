/*
 * Receives Excel application events through a COM connection point and forwards each one to the
 * owning ExcelApplication. The constructor finds the connection point on the Excel application
 * object by a fixed source interface identifier, registers this object as the sink and keeps the
 * returned cookie. Each event method sets ExcelThreadUtility.IsMainThreadBlocked to true around
 * the forwarded call, logging before and after, and clears the flag in a finally block. Dispose or
 * the finalizer uses the cookie to unregister the sink and releases the connection point.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GartaDex;

namespace Telrirex.Excel
{
  using Excel = Microsoft.Office.Interop.Excel;

  /// <summary>
  /// ClassInterfaceType.None means COM sees no generated class interface, only the interfaces the
  /// class implements, and the fixed Guid gives the class a stable COM identity.
  /// </summary>
  [Obfuscation(Exclude = true)]
  [ComVisible(true)]
  [Guid("3E6E9FCB-A6AB-44C3-AD56-BE5D5CEFB8A9")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ExcelApplicationEvents : IExcelApplicationEvents, IDisposable
  {
    /// <summary>
    /// Filled by FindConnectionPoint in the constructor and set back to null by Dispose.
    /// </summary>
    private IConnectionPoint myConnectionPoint;
    /// <summary>
    /// Registration cookie returned by Advise. Zero means the sink is not registered, and Dispose
    /// checks for zero to skip Unadvise.
    /// </summary>
    private int myCookie;

    private ExcelApplication ExcelApplication { get; set; }

    private IConnectionPoint ConnectionPoint
    {
      get { return myConnectionPoint; }
    }

    private int Cookie
    {
      get { return myCookie; }
    }

    /// <summary>
    /// Makes Dispose run its cleanup at most once, whether it is reached from Dispose() or from the
    /// finalizer.
    /// </summary>
    private Boolean Disposed { get; set; }

    /// <summary>
    /// The cast throws InvalidCastException if app does not expose IConnectionPointContainer.
    /// Advise is the last step because events can arrive as soon as it returns, so ExcelApplication
    /// must already be set by then.
    /// </summary>
    internal ExcelApplicationEvents(ExcelApplication excelApplication, Excel.Application app)
    {
      this.ExcelApplication = excelApplication;

      Guid source = new Guid("00024413-0000-0000-C000-000000000046");
      ((IConnectionPointContainer)app).FindConnectionPoint(ref source, out myConnectionPoint);
      
      ConnectionPoint.Advise(this, out myCookie);
    }

    /// <summary>
    /// Incoming dispatch calls are bound by this id, not by the method name, so each DispId must
    /// match the id the event source uses for the event.
    /// </summary>
    [DispId(1558)]
    public void SheetSelectionChange(
      [MarshalAs(UnmanagedType.IDispatch)] Object sheet,
      Excel.Range target)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      // The flag is true only while the forwarded handler runs. The finally below resets it both
      // on a normal return and when the handler throws.
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnSheetSelectionChange(sheet, target);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1561)]
    public void SheetActivate(
      [MarshalAs(UnmanagedType.IDispatch)] Object sheet)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnSheetActivate(sheet);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1563)]
    public void SheetCalculate(
      [MarshalAs(UnmanagedType.IDispatch)] Object sheet)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnSheetCalculate(sheet);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1564)]
    public void SheetChange(
      [MarshalAs(UnmanagedType.IDispatch)] Object sheet,
      Excel.Range target)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnSheetChange(sheet, target);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1567)]
    public void WorkbookOpen(Excel._Workbook workbook)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorkbookOpen(workbook);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1568)]
    public void WorkbookActivate(Excel._Workbook workbook)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorkbookActivate(workbook);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    /// <summary>
    /// cancel is passed by ref so the handler in ExcelApplication can change it, and the new value
    /// is marshalled back to the caller as a VARIANT_BOOL.
    /// </summary>
    [DispId(1570)]
    public void WorkbookBeforeClose(
      Excel._Workbook workbook,
      [MarshalAs(UnmanagedType.VariantBool)] ref Boolean cancel)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorkbookBeforeClose(workbook, ref cancel);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    /// <summary>
    /// saveUI is a plain input, while cancel is passed by ref so the handler's value goes back to
    /// the caller.
    /// </summary>
    [DispId(1571)]
    public void WorkbookBeforeSave(
      Excel._Workbook workbook,
      [MarshalAs(UnmanagedType.VariantBool)] Boolean saveUI,
      [MarshalAs(UnmanagedType.VariantBool)] ref Boolean cancel)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorkbookBeforeSave(workbook, saveUI, ref cancel);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(1572)]
    public void WorkbookBeforePrint(
      Excel._Workbook workbook,
      [MarshalAs(UnmanagedType.VariantBool)] ref Boolean cancel)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorkbookBeforePrint(workbook, ref cancel);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    [DispId(2157)]
    public void SheetPivotTableUpdate(
      [MarshalAs(UnmanagedType.IDispatch)] Object sheet,
       Excel.PivotTable target)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnSheetPivotTableUpdate(sheet, target);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    /// <summary>
    /// This method spells out In and Out explicitly, so cancel travels both ways, just as it does
    /// in the other handlers that take ref cancel.
    /// </summary>
    [DispId(1559)]
    public void SheetBeforeDoubleClick(
      [In][MarshalAs(UnmanagedType.IDispatch)] Object sheet,
      [In][MarshalAs(UnmanagedType.Interface)] Excel.Range target,
      [In, Out] ref Boolean cancel)
    {
      JetLogger.Instance.Log(() => "Blocking main thread.");
      ExcelThreadUtility.IsMainThreadBlocked = true;
      try
      {
        ExcelApplication.OnWorksheetBeforeDoubleClick(sheet, target, ref cancel);
      }
      finally
      {
        ExcelThreadUtility.IsMainThreadBlocked = false;
        JetLogger.Instance.Log(() => "Unblocking main thread.");
      }
    }

    /// <summary>
    /// Suppressing finalization after an explicit dispose stops the finalizer from calling
    /// Dispose(false) later.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void Dispose(Boolean disposing)
    {
      if (!Disposed)
      {
        // Any exception from Unadvise or ReleaseComObject is swallowed. The finally block still
        // clears both fields, so disposal never throws and always ends marked as done.
        try
        {
          // A zero cookie means Advise never returned one, for example when the constructor threw
          // first and the finalizer runs on that object. It also means an earlier cleanup already
          // cleared the cookie, so there is nothing to unregister.
          if (Cookie != 0) 
          {
            ConnectionPoint.Unadvise(Cookie);
            Marshal.ReleaseComObject(ConnectionPoint);
          }
        }
        catch { }
        finally
        {
          myConnectionPoint = null;
          myCookie = 0;
        }
        Disposed = true;
      }
    }

    /// <summary>
    /// Runs only when Dispose() was never called. Dispose(bool) ignores its argument, so the
    /// finalizer performs the same unregistration as an explicit dispose.
    /// </summary>
    ~ExcelApplicationEvents()
    {
      Dispose(false);
    }
  }
}
