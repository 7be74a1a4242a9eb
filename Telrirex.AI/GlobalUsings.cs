// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexWorksheet = Telrirex.Excel.JetWorksheet;
global using ITelrirexRange = Telrirex.Excel.Shared.Interfaces.IJetRange;
