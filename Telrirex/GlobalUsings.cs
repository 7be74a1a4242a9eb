// Shared.Resources.StringResources in ExcelDnaFunctionAttribute is GartaDex.Resources.StringResources.
global using Shared = GartaDex;
// The settings-service client provider of TalbeTia under its older name.
global using JetSettingsServiceClientProvider = TalbeTia.TelrirexSettingsServiceClientProvider;
global using JetSettingsServiceClientProviderConfiguration = TalbeTia.TelrirexSettingsServiceClientProviderConfiguration;
// The Financials renewal window of Telrirex.Framework under its older name.
global using JetFinancialsRenewWindow = Telrirex.Framework.Views.TelrirexFinancialsRenewWindow;
global using JetFinancialsRenewWindowViewModel = Telrirex.Framework.ViewModels.TelrirexFinancialsRenewWindowViewModel;
