// Half-renamed names: point them at the classes that exist.
global using TelrirexSettings = TalbeTia.JetSettings;
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetSettingsServiceClientProviderConfiguration = TalbeTia.TelrirexSettingsServiceClientProviderConfiguration;
