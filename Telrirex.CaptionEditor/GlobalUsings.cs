// The code names GartaDex's EventArgs<T> as Shared.EventArgs<T>.
global using Shared = GartaDex;
// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
