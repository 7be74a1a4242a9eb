// Telrirex* names of the Excel wrapper types, kept under their Jet* names.
global using TelrirexRange = Telrirex.Excel.JetRange;
global using TelrirexWorksheet = Telrirex.Excel.JetWorksheet;
global using TelrirexWorkbook = Telrirex.Excel.JetWorkbook;
global using ITelrirexRange = Telrirex.Excel.Shared.Interfaces.IJetRange;
global using ITelrirexWorksheet = Telrirex.Excel.Shared.Interfaces.IJetWorksheet;
global using ITelrirexNamedRangeCollection = Telrirex.Excel.Shared.Interfaces.IJetNamedRangeCollection;
global using ITelrirexChart = Telrirex.Excel.Shared.Interfaces.IJetChart;
global using TelrirexTags = GartaDex.Resources.JetTags;
