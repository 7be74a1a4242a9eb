using System.ComponentModel;
using static GartaDex.Extensions;
using GartaDex.Resources;

namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// Values are the HRESULT-style integers used for cell errors, with the displayed error text in
    /// Description.
    /// </summary>
    internal enum ExcelErrorCodes
    {
        [Description(@"#VALUE!")]
        Value = unchecked((int)0x800A07DF),

        [Description("#NAME?")]
        Name = unchecked((int)0x800A07ED),

        [Description("#NUM!")]
        Num = unchecked((int)0x800A07F4),

        [Description("#REF!")]
        Ref = unchecked((int)0x800A07E7),

        [Description("#NULL!")]
        Null = unchecked((int)0x800A07D0),

        [Description("#DIV/0!")]
        Div0 = unchecked((int)0x800A07D7),

        [Description("#N/A")]
        NA = unchecked((int)0x800A07FA),
        /// <summary>
        /// This entry has no error text, so its Description is empty.
        /// </summary>
        [Description("")]
        FailedDbDriverOperation = unchecked((int)0x800A03EC),

        /// <summary>
        /// Fallback value, whose Description reads "Invalid".
        /// </summary>
        [Description("Invalid")]
        Unknown = unchecked((int)0x80000000),

        /// <summary>
        /// The evaluating call failed on the formula itself; not a cell error value.
        /// </summary>
        [Description("Bad formula")]
        BadFormula = unchecked((int)0x80000001),

        /// <summary>
        /// The formula holds a string literal without its closing quote.
        /// </summary>
        [Description("Unterminated string")]
        UnterminatedString = unchecked((int)0x80000002)
    }
}
