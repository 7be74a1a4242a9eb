// Older namespace names the files import relatively ("using Common.UI.ViewModels;", "using Shared;").
global using Common = TalbeTia;
global using Shared = GartaDex;
// Telrirex* names of the data source interface, kept under its Jet* name.
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
global using TelrirexSettings = TalbeTia.JetSettings;
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using ErrorHandler = TalbeTia.ErrorHandler;
global using AssemblyLoader = Telrirex.Services.Shared.AssemblyLoading.AssemblyLoader;
