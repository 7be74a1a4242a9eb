// Shared.Resources.StringResources in ExcelDnaFunctionAttribute is GartaDex.Resources.StringResources (067).
global using Shared = GartaDex;
// The settings-service client provider of TalbeTia (036) under its older name.
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetSettingsServiceClientProviderConfiguration = TalbeTia.TelrirexSettingsServiceClientProviderConfiguration;
// The Financials renewal window of 048 under its older name.
global using JetFinancialsRenewWindow = Telrirex.Framework.Views.TelrirexFinancialsRenewWindow;
global using JetFinancialsRenewWindowViewModel = Telrirex.Framework.ViewModels.TelrirexFinancialsRenewWindowViewModel;
