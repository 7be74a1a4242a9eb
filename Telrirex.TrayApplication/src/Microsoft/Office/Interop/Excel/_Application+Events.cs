/*
 * Declares a COM delegate for Excel's workbook-activation event, which receives the activated
 * workbook marshaled as a COM interface.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Matches this local type to the Excel interop type by GUID and full name, so the two count as
    /// equivalent.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_WorkbookActivateEventHandler")]
    public delegate void AppEvents_WorkbookActivateEventHandler([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Workbook Wb);
}
