// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
global using TelrirexSettings = TalbeTia.JetSettings;
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetTrialVersionRegistryKey = GartaDex.TelrirexTrialVersionRegistryKey;
global using ExpiredJetLicenseException = Telrirex.Licensing.Shared.ExpiredTelrirexLicenseException;
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using TelrirexRange = Telrirex.Excel.JetRange;
global using TelrirexWorksheet = Telrirex.Excel.JetWorksheet;
