global using ErrorHandler = TalbeTia.ErrorHandler;
// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
global using TelrirexDataSource = Telrirex.Data.JetDataSource;
global using TelrirexDataSourceFactory = Telrirex.Data.JetDataSourceFactory;
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using TelrirexSettings = TalbeTia.JetSettings;
