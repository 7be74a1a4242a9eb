// Telrirex* names of the Excel wrapper types, kept under their Jet* names.
global using TelrirexRange = Telrirex.Excel.JetRange;
global using ITelrirexRange = Telrirex.Excel.Shared.Interfaces.IJetRange;
global using ITelrirexWorksheet = Telrirex.Excel.Shared.Interfaces.IJetWorksheet;
global using ITelrirexWorkbook = Telrirex.Excel.Shared.Interfaces.IJetWorkbook;
global using ITelrirexWorksheetCollection = Telrirex.Excel.Shared.Interfaces.IJetWorksheetCollection;
global using ITelrirexNamedRange = Telrirex.Excel.Shared.Interfaces.IJetNamedRange;
global using ITelrirexNamedRangeCollection = Telrirex.Excel.Shared.Interfaces.IJetNamedRangeCollection;
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
global using TelrirexSettings = TalbeTia.JetSettings;
global using StringCollection = System.Collections.Specialized.StringCollection;
