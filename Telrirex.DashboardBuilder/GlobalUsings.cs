// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using TelrirexSettings = TalbeTia.JetSettings;
global using CorruptTelrirexActivationTokenException = GartaDex.CorruptJetActivationTokenException;
global using JetMessageBox = Telrirex.DashboardBuilder.Views.TelrirexMessageBox;
