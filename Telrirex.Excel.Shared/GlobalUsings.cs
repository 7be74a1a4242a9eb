// Telrirex* names of the Excel interfaces, kept under their Jet* names.
global using ITelrirexRange = Telrirex.Excel.Shared.Interfaces.IJetRange;
global using ITelrirexWorksheet = Telrirex.Excel.Shared.Interfaces.IJetWorksheet;
global using ITelrirexWorksheetCollection = Telrirex.Excel.Shared.Interfaces.IJetWorksheetCollection;
