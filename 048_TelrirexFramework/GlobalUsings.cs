// Telrirex names of TalbeTia.UI types that exist under their Jet names.
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
global using TelrirexSettings = TalbeTia.JetSettings;
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetTrialVersionRegistryKey = GartaDex.TelrirexTrialVersionRegistryKey;
