// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using ITelrirexNamedRangeCollection = Telrirex.Excel.Shared.Interfaces.IJetNamedRangeCollection;
global using TelrirexDocument = Telrirex.Word.JetDocument;
global using ITelrirexNamedRange = Telrirex.Excel.Shared.Interfaces.IJetNamedRange;
global using ITelrirexRange = Telrirex.Excel.Shared.Interfaces.IJetRange;
global using ITelrirexChart = Telrirex.Excel.Shared.Interfaces.IJetChart;
global using TelrirexWorksheet = Telrirex.Excel.JetWorksheet;
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using ErrorHandler = TalbeTia.ErrorHandler;
