/*
 * Declares the dispatch interface through which Excel delivers application events to this code.
 * Excel calls these methods through IDispatch by the DispId numbers, not by method name. Each
 * DispId must therefore match the number Excel fires for that event, or the handler is never
 * called. Sheet parameters are plain IDispatch objects because the sheet may be a worksheet or a
 * chart. Parameters passed as ref bool cancel let a handler stop Excel's default action by setting
 * the value to true.
 */
using System;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace Telrirex.Excel
{
    /// <summary>
    /// ComVisible and InterfaceIsIDispatch expose this interface as a late-bound dispatch interface
    /// that Excel can invoke.
    /// </summary>
    [ComVisible(true)]
    [Guid("DB3F9A49-3F0B-489C-9FC9-997F25F7BC20")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IExcelApplicationEvents
    {
        [DispId(1558)]
        void SheetSelectionChange(
            [MarshalAs(UnmanagedType.IDispatch)] object sheet, Microsoft.Office.Interop.Excel.Range target);
        [DispId(1561)]
        void SheetActivate([MarshalAs(UnmanagedType.IDispatch)] object sheet);
        [DispId(1563)]
        void SheetCalculate([MarshalAs(UnmanagedType.IDispatch)] object sheet);
        [DispId(1564)]
        void SheetChange([MarshalAs(UnmanagedType.IDispatch)] object sheet, Microsoft.Office.Interop.Excel.Range target);
        [DispId(1567)]
        void WorkbookOpen(Microsoft.Office.Interop.Excel._Workbook workbook);
        [DispId(1568)]
        void WorkbookActivate(Microsoft.Office.Interop.Excel._Workbook workbook);
        /// <summary>
        /// VariantBool marshals cancel as a COM VARIANT_BOOL; setting it to true keeps the workbook
        /// open.
        /// </summary>
        [DispId(1570)]
        void WorkbookBeforeClose(
            Microsoft.Office.Interop.Excel._Workbook workbook, [MarshalAs(UnmanagedType.VariantBool)] ref bool cancel);
        /// <summary>
        /// saveUI is true when Excel is about to show the Save As dialog; setting cancel to true
        /// stops the save.
        /// </summary>
        [DispId(1571)]
        void WorkbookBeforeSave(
            Microsoft.Office.Interop.Excel._Workbook workbook, 
            [MarshalAs(UnmanagedType.VariantBool)] bool saveUI, 
            [MarshalAs(UnmanagedType.VariantBool)]ref bool cancel);
        [DispId(1572)]
        void WorkbookBeforePrint(
            Microsoft.Office.Interop.Excel._Workbook workbook, [MarshalAs(UnmanagedType.VariantBool)] ref bool cancel);
        [DispId(2157)]
        void SheetPivotTableUpdate(
            [MarshalAs(UnmanagedType.IDispatch)] object sheet, Microsoft.Office.Interop.Excel.PivotTable target);
        /// <summary>
        /// Setting cancel to true suppresses Excel's own double-click action on the target range.
        /// </summary>
        [DispId(1559)]
        void SheetBeforeDoubleClick(
            [In, MarshalAs(UnmanagedType.IDispatch)] object sheet,
            [In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Excel.Range target,
            [In, Out] ref bool cancel);
    }
}
