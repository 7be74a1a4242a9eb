// Telrirex* names of the service's database context, service base and settings, kept under the names that exist.
global using TelrirexServiceEntities = BelviDor.Database.Entities.JetServiceEntities;
global using TelrirexServiceBase = Telrirex.Services.JetServiceBase;
global using TelrirexServicesSettings = Telrirex.Services.JetServicesSettings;
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
