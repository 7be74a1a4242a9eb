namespace Telrirex.Excel
{
    internal partial class ExcelApplication
    {
        /// <summary>
        /// The address of the central service that programs starting this Excel hand on to it.
        /// </summary>
        public string TelrirexServerAddress { get; set; }
    }
}
