/*
 * Read-only view of cloud settings: identity values for sign-in, a scope array and endpoint URLs
 * for each service, token-cache options, a timeout and a logging switch.
 */
namespace Telrirex.PlatformIntegration.Models.Configs;

public interface ICloudConfigurationVariables
{
    string PlatformEnvironmentTarget { get; }
    string ClientId { get; }
    string TenantId { get; }
    string Instance { get; }
    string Policy { get; }
    string ClientSecret { get; }
    /// <summary>
    /// Scopes are arrays kept per API: user login, product API, AI and Angle Professional.
    /// </summary>
    string[] UserLoginScopes { get; }
    string[] ProductApiScopes { get; }
    string[] AiApiScopes { get; }
    string AiUrl { get; }
    string AiAnalystUrl { get; }
    string AiReportAssistUrl { get; }
    string ProductApiUri { get; }
    string ProductName { get; }
    string LoginUrl { get; }
    string OpenIdUrl { get; }
    string RedirectUri { get; }
    string PanelUrl { get; }
    /// <summary>
    /// Works together with CacheTokenPath below.
    /// </summary>
    bool CacheTokenLocally { get; }
    string CacheTokenPath { get; }
    /// <summary>
    /// An int with no unit stated here.
    /// </summary>
    int Timeout { get; }
    bool Logging { get; }
    string UserMaintenanceUrl { get; }
    string AppRegistrationUrl { get; }
    string BelroTiaOnlineDataSourceUrl { get; }
    string AccessReportsCenterUrl { get; }
    string[] AngleProfessionalScopes { get; }
    string AnglesProfessionalUrl { get; }
    string AngleProfessionalProductName { get; }
    string AccessReportsCenterReportsPageUrl { get; }
}
