// Telrirex* names of the Excel interfaces, kept under their Jet* names.
global using ITelrirexWorkbook = Telrirex.Excel.Shared.Interfaces.IJetWorkbook;
global using ITelrirexWorksheet = Telrirex.Excel.Shared.Interfaces.IJetWorksheet;
global using ITelrirexNamedRange = Telrirex.Excel.Shared.Interfaces.IJetNamedRange;
