// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel): the enumerations
// the solution passes to Excel, with Excel's own values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlR1C1 = -4150, xlA1 = 1 }

    public enum XlSearchDirection { xlPrevious = 2, xlNext = 1 }

    public enum XlSearchOrder { xlByColumns = 2, xlByRows = 1 }

    public enum XlLookAt { xlPart = 2, xlWhole = 1 }

    public enum XlFindLookIn { xlFormulas = -4123, xlComments = -4144, xlValues = -4163 }

    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlDashDot = 4, xlDashDotDot = 5, xlDot = -4118, xlDouble = -4119, xlSlantDashDot = 13, xlLineStyleNone = -4142 }

    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }

    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }

    public enum XlXLMMacroType { xlCommand = 2, xlFunction = 1, xlNotXLM = 3 }

    public enum XlCellType { xlCellTypeConstants = 2, xlCellTypeFormulas = -4123, xlCellTypeBlanks = 4, xlCellTypeLastCell = 11 }

    public enum XlSpecialCellsValue { xlNumbers = 1, xlTextValues = 2, xlLogical = 4, xlErrors = 16 }

    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormulas = -4123, xlPasteValues = -4163, xlPasteFormats = -4122, xlPasteAllMergingConditionalFormats = 14 }

    /// <summary>
    /// Excel also has Add, Subtract, Multiply and Divide operations; only None exists here, so
    /// PasteSpecial cannot combine pasted values.
    /// </summary>
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }

    public enum XlPageBreak { xlPageBreakAutomatic = -4105, xlPageBreakManual = -4135, xlPageBreakNone = -4142 }

    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }

    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }

    public enum XlPictureAppearance { xlPrinter = 2, xlScreen = 1 }

    public enum XlCopyPictureFormat { xlBitmap = 2, xlPicture = -4147 }

    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }

    public enum XlMousePointer { xlDefault = -4143, xlIBeam = 3, xlNorthwestArrow = 1, xlWait = 2 }

    public enum XlEnableCancelKey { xlDisabled = 0, xlErrorHandler = 2, xlInterrupt = 1 }

    /// <summary>
    /// Excel also names 0 as xlSrcExternal, beside other source types; here 0 names no member, so
    /// default(XlListObjectSourceType) is unnamed.
    /// </summary>
    public enum XlListObjectSourceType { xlSrcRange = 1 }

    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }

    public enum XlFileFormat { xlCSV = 6, xlCurrentPlatformText = -4158, xlHtml = 44, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52, xlWorkbookNormal = -4143 }

    public enum XlApplicationInternational { xlListSeparator = 5, xlDecimalSeparator = 3, xlLeftBrace = 12, xlRightBrace = 13, xlColumnSeparator = 14, xlRowSeparator = 15, xlCountryCode = 1 }

    public enum XlPivotTableSourceType { xlDatabase = 1, xlExternal = 2 }

    public enum XlConnectionType { xlConnectionTypeOLEDB = 1, xlConnectionTypeODBC = 2 }

    public enum XlCmdType { xlCmdCube = 1, xlCmdSql = 2, xlCmdTable = 3, xlCmdDefault = 4 }

    public enum XlCVError { xlErrDiv0 = 2007, xlErrNA = 2042, xlErrName = 2029, xlErrNull = 2000, xlErrNum = 2036, xlErrRef = 2023, xlErrValue = 2015 }
}
