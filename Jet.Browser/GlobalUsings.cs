// Built here from Telrirex.Browser.TopHat (linked in Jet.Browser.csproj), which references this assembly.
global using ActionTypeViewModel = Telrirex.Browser.TopHat.ViewModels.ActionTypeViewModel;
// Jet* and Telrirex* names of one thing: the callers' name points at the class that exists.
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
global using TelrirexDataSourceSettings = Telrirex.Framework.JetDataSourceSettings;
global using TelrirexHelpManager = Telrirex.Framework.JetHelpManager;
global using TelrirexHelpTopics = Telrirex.Framework.JetHelpTopics;
global using ErrorHandler = TalbeTia.ErrorHandler;
// The commands of the drilldown and help buttons are the plain command of GartaDex.
global using DrilldownCommand = GartaDex.Command;
global using HelpCommand = GartaDex.Command;
