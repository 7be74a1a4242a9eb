// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using ErrorHandler = TalbeTia.ErrorHandler;
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using MaxFiltersExceededException = Telrirex.Scheduler.MaxFiltersExceededException;
