namespace PririNor.EPPlus
{
    internal class ExcelWorksheetJetWrapper
    {
        public ExcelWorksheetJetWrapper(OfficeOpenXml.ExcelWorksheet worksheet) { }
    }
}
