/*
 * Defines Excel cell error codes, each tied to its displayed error text through a Description
 * attribute, and the kinds of sheet a formula can sit on.
 */
namespace Telrirex.Excel
{
    enum ExcelErrorCodes
    {
        [System.ComponentModel.Description("#VALUE!")]
        Value = unchecked((int)0x800A07DF),
        [System.ComponentModel.Description("#NAME?")]
        Name = unchecked((int)0x800A07ED),
        [System.ComponentModel.Description("#NUM!")]
        Num = unchecked((int)0x800A07F4),
        [System.ComponentModel.Description("#REF!")]
        Ref = unchecked((int)0x800A07E7),
        [System.ComponentModel.Description("#NULL!")]
        Null = unchecked((int)0x800A07D0),
        [System.ComponentModel.Description("#DIV/0!")]
        Div0 = unchecked((int)0x800A07D7),
        [System.ComponentModel.Description("#N/A")]
        NA = unchecked((int)0x800A07FA),
        [System.ComponentModel.Description("Invalid")]
        Unknown = unchecked((int)0x80000000),
    }

    /// <summary>
    /// Type of sheet the formula is on
    /// </summary>
    enum FormulaSheetType
    {
        Report = 0,
        Design = 1,
        DesignLocal = 2,
    }
}
