/*
 * Supplies the platform configuration for one of three fixed environments, chosen by the target
 * name held in a FileCloudConfigurationVariables. The constructor keeps that object and calls
 * SetConfig, which maps the name to a Target. SetConfig then fills a private PlatformVariables
 * with shared defaults plus the client id, tenant, scopes and endpoints of that environment. Every
 * interface member is implemented explicitly and reads from PlatformVariables, so the values are
 * reachable only through an ICloudConfigurationVariables reference. When the target is unspecified
 * nothing is filled in: strings and arrays stay null, booleans false and Timeout zero.
 */
namespace Telrirex.PlatformIntegration.Models.Configs
{
    public class PlatformEnvironment : ICloudConfigurationVariables
    {
        #region Interface members implementation

  /// <summary>
  /// Explicit implementations: these members are not visible on a PlatformEnvironment-typed
  /// variable and need a cast to the interface.
  /// </summary>
  string ICloudConfigurationVariables.PlatformEnvironmentTarget => myPlatformVariables.PlatformEnvironmentTarget;

  string ICloudConfigurationVariables.ClientId => myPlatformVariables.ClientId;

  string ICloudConfigurationVariables.TenantId => myPlatformVariables.TenantId;

  /// <summary>
  /// SetConfig never assigns Instance or Policy, so both read null for every target.
  /// </summary>
  string ICloudConfigurationVariables.Instance => myPlatformVariables.Instance;

  string ICloudConfigurationVariables.Policy => myPlatformVariables.Policy;

  string ICloudConfigurationVariables.ClientSecret => myPlatformVariables.ClientSecret;

  /// <summary>
  /// Array members hand out the stored array itself, so a caller that changes an element changes
  /// the configuration for every other reader.
  /// </summary>
  string[] ICloudConfigurationVariables.UserLoginScopes => myPlatformVariables.UserLoginScopes;

  string[] ICloudConfigurationVariables.ProductApiScopes => myPlatformVariables.ProductApiScopes;

  string[] ICloudConfigurationVariables.AiApiScopes => myPlatformVariables.AiApiScopes;

  string ICloudConfigurationVariables.ProductApiUri => myPlatformVariables.ProductApiUri;
  string ICloudConfigurationVariables.AiUrl => myPlatformVariables.AiUrl;
  string ICloudConfigurationVariables.AiAnalystUrl => myPlatformVariables.AiAnalystUrl;
  string ICloudConfigurationVariables.AiReportAssistUrl => myPlatformVariables.AiReportAssistUrl;

  string ICloudConfigurationVariables.ProductName => myPlatformVariables.ProductName;

  string ICloudConfigurationVariables.LoginUrl => string.Format(myPlatformVariables.LoginUrl, myPlatformVariables.TenantId);

  /// <summary>
  /// Same tenant substitution as LoginUrl, giving the OpenID Connect discovery document address.
  /// </summary>
  string ICloudConfigurationVariables.OpenIdUrl => string.Format(myPlatformVariables.OpenIdUrl, myPlatformVariables.TenantId);

  string ICloudConfigurationVariables.RedirectUri => myPlatformVariables.RedirectUri;

  string ICloudConfigurationVariables.PanelUrl => myPlatformVariables.PanelUrl;

  /// <summary>
  /// True for every specified target.
  /// </summary>
  bool ICloudConfigurationVariables.CacheTokenLocally => myPlatformVariables.CacheTokenLocally;

  string ICloudConfigurationVariables.CacheTokenPath => myPlatformVariables.CacheTokenPath;

  /// <summary>
  /// 120 for every specified target, zero when the target is unspecified.
  /// </summary>
  int ICloudConfigurationVariables.Timeout => myPlatformVariables.Timeout;

  bool ICloudConfigurationVariables.Logging => myPlatformVariables.Logging;

  string ICloudConfigurationVariables.UserMaintenanceUrl => myPlatformVariables.UserMaintenanceUrl;

  string ICloudConfigurationVariables.AppRegistrationUrl => myPlatformVariables.AppRegistrationUrl;

  string ICloudConfigurationVariables.BelroTiaOnlineDataSourceUrl => myPlatformVariables.BelroTiaOnlineDataSourceUrl;

  string ICloudConfigurationVariables.AccessReportsCenterUrl => myPlatformVariables.AccessReportsCenterUrl;

  string[] ICloudConfigurationVariables.AngleProfessionalScopes => myPlatformVariables.AngleProfessionalScopes;

  string ICloudConfigurationVariables.AnglesProfessionalUrl => myPlatformVariables.AnglesProfessionalUrl;

  string ICloudConfigurationVariables.AngleProfessionalProductName => myPlatformVariables.AngleProfessionalProductName;

  string ICloudConfigurationVariables.AccessReportsCenterReportsPageUrl => myPlatformVariables.AccessReportsCenterReportsPageUrl;

  /// <summary>
  /// Kept so SetConfig can be run again against the same object.
  /// </summary>
  private readonly FileCloudConfigurationVariables myFileCloudConfigurationVariables;
  /// <summary>
  /// Created once and changed in place; a later SetConfig overwrites fields but never clears them.
  /// </summary>
  private readonly PlatformVariables myPlatformVariables = new PlatformVariables();

  /// <summary>
  /// A null argument, or a null target name inside it, fails in DetermineTarget with
  /// NullReferenceException.
  /// </summary>
  public PlatformEnvironment(FileCloudConfigurationVariables variables)
  {
    myFileCloudConfigurationVariables = variables;
    SetConfig();
  }

  #endregion

  #region Public Methods

  /// <summary>
  /// Public so it can be called again; each call re-reads the target from the stored file variables
  /// object and overwrites the values for the matching environment.
  /// </summary>
  public void SetConfig()
        {
            var target = DetermineTarget(myFileCloudConfigurationVariables);
            // Returning here leaves any earlier values untouched, so re-running with an
            // unrecognised name keeps the previous environment.
            if (target == Target.Unspecified)
                return;
            
            // Logging is the only setting copied from the file variables; the other values below
            // are fixed defaults shared by all three environments.
            myPlatformVariables.Logging = myFileCloudConfigurationVariables.Logging;
            myPlatformVariables.ClientSecret = "";
            myPlatformVariables.ProductName = "Jet";
            myPlatformVariables.PanelUrl = "";
            myPlatformVariables.CacheTokenLocally = true;
            myPlatformVariables.CacheTokenPath = "token.txt";
            myPlatformVariables.Timeout = 120;
            myPlatformVariables.RedirectUri = "http://localhost";
            myPlatformVariables.AngleProfessionalProductName = "Angles";
            

            // No default branch is needed because Unspecified has already returned. Each case
            // assigns the same nineteen fields, in a slightly different order for staging and
            // production.
            switch (target)
            {
                case Target.Development:
                    myPlatformVariables.PlatformEnvironmentTarget = "Development";
                    myPlatformVariables.ClientId = "<development-client-id>";
                    myPlatformVariables.TenantId = "tenant-dev.example";
                    // Splitting on commas yields three scopes here: "openid", "profile" and the
                    // API scope; a string without a comma, as on the next line, gives a
                    // one-element array.
                    myPlatformVariables.UserLoginScopes = "openid,profile,https://tenant-dev.example/api/licensing-products/access_as_user".Split(',');
                    myPlatformVariables.ProductApiScopes= "https://tenant-dev.example/api/licensing-products/.default".Split(',');
                    myPlatformVariables.ProductApiUri = "https://products-api-dev.example:443";
                    myPlatformVariables.LoginUrl = "https://login-dev.example/{0}/tfp/B2C_1A_SignInWithRest";
                    myPlatformVariables.OpenIdUrl = "https://login-dev.example/{0}/B2C_1A_SignInWithRest/v2.0/.well-known/openid-configuration";
                    myPlatformVariables.AppRegistrationUrl = "https://portal-dev.example/secure/settings/services";
                    myPlatformVariables.UserMaintenanceUrl = "https://portal-dev.example/secure/manage/users";
                    myPlatformVariables.AiApiScopes = "openid,profile,https://tenant-dev.example/api/doc-assist/access_as_user".Split(',');
                    myPlatformVariables.AiUrl = "https://ai-dev.example/doc-assist/mfe/bootstrap.js";
                    myPlatformVariables.AiAnalystUrl = "https://ai-dev.example/data-analyst";
                    myPlatformVariables.AiReportAssistUrl = "https://ai-dev.example/author-assist";
                    myPlatformVariables.AnglesProfessionalUrl = "https://angles-dev.example/api";
                    myPlatformVariables.BelroTiaOnlineDataSourceUrl = "https://angles-dev.example/manage-connections";
                    myPlatformVariables.AccessReportsCenterUrl = "https://angles-dev.example/home";
                    // Only the API scope, without the openid and profile entries that the login
                    // and AI scope lists carry.
                    myPlatformVariables.AngleProfessionalScopes = "https://tenant-dev.example/api/operational-reporting/access_as_user".Split(',');
                    myPlatformVariables.AccessReportsCenterReportsPageUrl = "https://angles-dev.example/reports";
                    break;
                case Target.Staging:
                    myPlatformVariables.PlatformEnvironmentTarget = "Staging";
                    myPlatformVariables.ClientId = "<staging-client-id>";
                    myPlatformVariables.TenantId = "tenant-staging.example";
                    myPlatformVariables.UserLoginScopes = "openid,profile,https://tenant-staging.example/api/licensing-products/access_as_user".Split(',');
                    myPlatformVariables.ProductApiScopes = "https://tenant-staging.example/api/licensing-products/.default".Split(',');
                    myPlatformVariables.ProductApiUri = "https://products-api-staging.example:443";
                    myPlatformVariables.LoginUrl = "https://login-staging.example/{0}/tfp/B2C_1A_SignInWithRest";
                    myPlatformVariables.OpenIdUrl = "https://login-staging.example/{0}/B2C_1A_SignInWithRest/v2.0/.well-known/openid-configuration";
                    myPlatformVariables.AppRegistrationUrl = "https://portal-staging.example/secure/settings/services";
                    myPlatformVariables.UserMaintenanceUrl = "https://portal-staging.example/secure/manage/users";
                    myPlatformVariables.AiApiScopes = "openid,profile,https://tenant-staging.example/api/doc-assist/access_as_user".Split(',');
                    myPlatformVariables.AiUrl = "https://ai-staging.example/doc-assist/mfe/bootstrap.js";
                    myPlatformVariables.AiAnalystUrl = "https://ai-staging.example/data-analyst";
                    myPlatformVariables.AiReportAssistUrl = "https://ai-staging.example/author-assist";
                    // In staging and production these two report pages sit on a different host
                    // from AnglesProfessionalUrl, while development uses one host for all three.
                    myPlatformVariables.BelroTiaOnlineDataSourceUrl = "https://reports-staging.example/manage-connections";
                    myPlatformVariables.AccessReportsCenterUrl = "https://reports-staging.example/home";
                    myPlatformVariables.AnglesProfessionalUrl = "https://angles-staging.example/api";
                    myPlatformVariables.AngleProfessionalScopes = "https://tenant-staging.example/api/operational-reporting/access_as_user".Split(',');
                    myPlatformVariables.AccessReportsCenterReportsPageUrl = "https://reports-staging.example/reports";
					break;
                case Target.Production:
                    myPlatformVariables.PlatformEnvironmentTarget = "Production";
                    myPlatformVariables.ClientId = "<production-client-id>";
                    myPlatformVariables.TenantId = "tenant.example";
                    myPlatformVariables.UserLoginScopes = "openid,profile,https://tenant.example/api/licensing-products/access_as_user".Split(',');
                    myPlatformVariables.ProductApiScopes = "https://tenant.example/api/licensing-products/.default".Split(',');
                    myPlatformVariables.ProductApiUri = "https://products-api.example:443";
                    myPlatformVariables.LoginUrl = "https://login.example/{0}/tfp/B2C_1A_SignInWithRest";
                    myPlatformVariables.OpenIdUrl = "https://login.example/{0}/B2C_1A_SignInWithRest/v2.0/.well-known/openid-configuration";
                    // In production the app registration page uses a different host from the user
                    // maintenance page; development and staging share one portal host for both.
                    myPlatformVariables.AppRegistrationUrl = "https://portal-platform.example/secure/settings/services";
                    myPlatformVariables.UserMaintenanceUrl = "https://portal.example/secure/manage/users";
                    myPlatformVariables.AiApiScopes = "openid,profile,https://tenant.example/api/doc-assist/access_as_user".Split(',');
                    myPlatformVariables.AiUrl = "https://ai.example/doc-assist/mfe/bootstrap.js";
                    myPlatformVariables.AiAnalystUrl = "https://ai.example/data-analyst";
                    myPlatformVariables.AiReportAssistUrl = "https://ai.example/author-assist";
                    myPlatformVariables.BelroTiaOnlineDataSourceUrl = "https://reports.example/manage-connections";
                    myPlatformVariables.AccessReportsCenterUrl = "https://reports.example/home";
                    myPlatformVariables.AnglesProfessionalUrl = "https://angles.example/api";
                    myPlatformVariables.AngleProfessionalScopes = "https://tenant.example/api/operational-reporting/access_as_user".Split(',');
                    myPlatformVariables.AccessReportsCenterReportsPageUrl = "https://reports.example/reports";
					break;
            }
        }

  #endregion

  #region Private Methods

  /// <summary>
  /// Lower-cases the name with the current culture and accepts short or long forms, so "DEV" and
  /// "Development" both give Development. Any unlisted name such as "qa" matches no case and stays
  /// Unspecified, the same as an empty string.
  /// </summary>
  private Target DetermineTarget(FileCloudConfigurationVariables variables)
        {
            var target = Target.Unspecified;

            switch (variables.PlatformEnvironmentTarget.ToLower())
            {
                case "":
                    target = Target.Unspecified;
                    break;
                case "dev":
                case "development":
                    target = Target.Development;
                    break;
                case "stage":
                case "staging":
                    target = Target.Staging;
                    break;
                case "prod":
                case "production":
                    target = Target.Production;
                    break;
            }

            return target;
        }

  #endregion

  #region Subclasses

  /// <summary>
  /// Plain holder for the resolved values; within this class only SetConfig writes to it.
  /// </summary>
  public class PlatformVariables
  {
   #region Auto-properties

   public string PlatformEnvironmentTarget { get; set; }
   public string ClientId { get; set; }
   public string TenantId { get; set; }
   public string Instance { get; set; }
   public string Policy { get; set; }
   public string ClientSecret { get; set; }
   public string[] UserLoginScopes { get; set; }
   public string[] ProductApiScopes { get; set; }
   public string[] AiApiScopes { get; set; }
   public string ProductApiUri { get; set; }
   public string AiUrl { get; set; }
   public string AiAnalystUrl { get; set; }
   public string AiReportAssistUrl { get; set; }
   public string ProductName { get; set; }
   public string LoginUrl { get; set; }
   public string OpenIdUrl { get; set; }
   public string RedirectUri { get; set; }
   public string PanelUrl { get; set; }
   public bool CacheTokenLocally { get; set; }
   public string CacheTokenPath { get; set; }
   public int Timeout { get; set; }
   public bool Logging { get; set; }
   public string UserMaintenanceUrl { get; set; }
   public string AppRegistrationUrl { get; set; }
   public string BelroTiaOnlineDataSourceUrl { get; set; }
   public string AccessReportsCenterUrl { get; set; }
   public string[] AngleProfessionalScopes { get; set; }
   public string AngleProfessionalProductName { get; set; }
   public string AnglesProfessionalUrl { get; set; }
   public string AccessReportsCenterReportsPageUrl { get; set; }

   #endregion
  }

  #endregion
  
  /// <summary>
  /// Unspecified is the first member, so it is also the enum's default value.
  /// </summary>
  public enum Target
  {
   Unspecified,
   Development,
   Staging,
   Production
  }
    }
}
