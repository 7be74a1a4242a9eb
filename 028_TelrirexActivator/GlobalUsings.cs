// ExcelUtility: 066's GartaDex.ExcelUtility holds RemoveDisabledJetAddIn; 045's Telrirex.Excel.ExcelUtility does not.
global using ExcelUtility = GartaDex.ExcelUtility;
global using ErrorHandler = TalbeTia.ErrorHandler;
