// Half-renamed names point at the types that exist.
global using TelrirexFunction = Telrirex.Functions.JetFunction;
global using TelrirexTags = GartaDex.Resources.JetTags;
global using ITelrirexDataSource = Telrirex.Data.IJetDataSource;
global using TelrirexDataSourceFactory = Telrirex.Data.JetDataSourceFactory;
// The engine's telemetry is its AnalyticsManager (RunId, RecordException, RecordFunction).
global using TelemetryManager = PririNor.Engine.AnalyticsManager;
// "Shared" is the old name of the GartaDex namespace (Shared.Regex, Shared.DataSourceType, Shared.Resources).
global using Shared = GartaDex;
