// Half-renamed names of the data-source types: the callers' names point at the classes that exist.
global using TelrirexDataSource = Telrirex.Data.JetDataSource;
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
global using ITelrirexFront = Telrirex.Data.Nav.IJetFront;
global using DataServiceContractBehaviorAttribute = Telrirex.Services.Shared.Attributes.TelrirexServiceContractBehaviorAttribute;
