// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using ErrorHandler = TalbeTia.ErrorHandler;
