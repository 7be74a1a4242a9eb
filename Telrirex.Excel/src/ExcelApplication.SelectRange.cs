using GartaDex;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal partial class ExcelApplication
    {
        /// <summary>
        /// Lets the user pick a range in Excel (an input box of type 8, a cell reference) and
        /// returns its address with the sheet name; null when the user cancels.
        /// </summary>
        public string SelectRange(string prompt, string title)
        {
            return Application.InputBox(prompt, title, Type: 8) is Excel.Range range ? new JetRange(range).GetAddress(AddressMode.Absolute, true) : null;
        }
    }
}
