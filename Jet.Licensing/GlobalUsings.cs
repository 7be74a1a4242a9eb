// Half-renamed names: point them at the classes that exist.
global using TelrirexSettings = TalbeTia.JetSettings;
global using JetSettingsServiceClientProviderConfiguration = TalbeTia.TelrirexSettingsServiceClientProviderConfiguration;
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetTrialVersionRegistryKey = GartaDex.TelrirexTrialVersionRegistryKey;
global using TelrirexDialogIcon = TalbeTia.UI.Windows.JetDialogIcon;
global using TelrirexDialogButtons = TalbeTia.UI.Windows.JetDialogButtons;
global using TelrirexDialogResult = TalbeTia.UI.Windows.JetDialogResult;
