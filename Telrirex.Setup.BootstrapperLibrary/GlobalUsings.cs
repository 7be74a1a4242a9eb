// Jet and Telrirex names of one thing: the callers use both.
global using JetBootstrapperApplication = Telrirex.Setup.BootstrapperLibrary.TelrirexBootstrapperApplication;
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
// The page view models' base and command are GartaDex's.
global using PropertyNotifyBase = GartaDex.ViewModelBase;
global using RelayCommand = GartaDex.Command;
