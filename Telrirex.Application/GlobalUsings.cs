// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
// Telrirex.Excel.Marshal (COM release only) and System's are both imported.
global using Marshal = System.Runtime.InteropServices.Marshal;
