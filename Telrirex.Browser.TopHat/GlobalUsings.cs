// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using ErrorHandler = TalbeTia.ErrorHandler;
