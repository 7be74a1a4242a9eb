/*
 * Declares the delegate shapes, numeric enums and COM ribbon interface used when talking to Excel.
 * Each enum member's number is the code passed to Excel, so the number must stay as it is even if
 * a member is renamed.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace Telrirex.Excel
{
    /// <summary>
    /// Takes no input and returns the active workbook wrapped as a JetWorkbook.
    /// </summary>
    internal delegate JetWorkbook GetActiveWorkbookDelegate();
    /// <summary>
    /// The formula is passed as object and the result comes back as object, so callers must cast it
    /// to the type they need.
    /// </summary>
    internal delegate object EvaluateFormulaDelegate(object formula, bool local);

    internal enum ExcelLegacyFileFormat
    {
        ExcelTemplate = 17,
        ExcelWorkbook = 56,
        Excel95Workbook = 39
    }

    internal enum Excel2007FileFormat
    {
        ExcelWorkbookBinary = 50,
        ExcelWorkbook = 51,
        ExcelWorkbookMacroEnabled = 52,
        ExcelTemplateMacroEnabled = 53,
        ExcelTemplate = 54,
        ExcelAddIn = 55
    }

    internal enum PasteType
    {
        XlPasteAll = -4104,
        XlPasteAllExceptBorders = 7,
        XlPasteAllMergingConditionalFormats = 14,
        XlPasteAllUsingSourceTheme = 13,
        XlPasteColumnWidths = 8,
        XlPasteComments = -4144,
        XlPasteFormats = -4122,
        XlPasteFormulas = -4123,
        XlPasteFormulasAndNumberFormats = 11,
        XlPasteValidation = 6,
        XlPasteValues = -4163,
        XlPasteValuesAndNumberFormats = 12
    }

    /// <summary>
    /// The Guid must match the Office ribbon interface so a ribbon object can be cast to it, and
    /// each DispId picks the method by dispatch id. Invalidate refreshes every control, while
    /// InvalidateControl refreshes only the control with the given id.
    /// </summary>
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {
        [DispId(1)]
        void Invalidate();

        [DispId(2)]
        void InvalidateControl(string id);
    }
}
