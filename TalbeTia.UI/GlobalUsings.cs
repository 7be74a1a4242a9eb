// The Telrirex name of the add-in settings, kept under its Jet name.
global using TelrirexSettings = TalbeTia.JetSettings;
