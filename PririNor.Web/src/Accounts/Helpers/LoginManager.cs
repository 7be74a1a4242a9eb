/*
 * Runs the server-side part of an OpenID Connect sign-in. It trades the authorization code for
 * tokens, then uses the back-end service clients to test the connection, load the user's language,
 * check activation, and fill the session with user, license and installer data before starting
 * analytics. Each step writes to SessionWrapper and later steps read what earlier ones stored, so
 * the call order in ExternalLoginSuccessful matters.
 */
using System.Threading.Tasks;
using IdentityModel.Client;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Areas.Settings.Controllers;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Identity;
using GartaDex.Web;
using Microsoft.Owin.Security.Notifications;
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.ServiceModel;
using System.Threading;
using BelviDor.Accounts.Client;

namespace PririNor.Web.Areas.Accounts.Helpers
{
  internal class LoginManager
  {
    /// <summary>
    /// The identity, redirect and post-logout addresses below are built by plain concatenation, so
    /// this setting is expected to end with a slash.
    /// </summary>
    public static string TelrirexHubUri = ConfigurationManager.AppSettings["TelrirexHubUri"];

    public static string IdentityServerUri = TelrirexHubUri + "identity";

    public static string RedirectUri = TelrirexHubUri + "signin-oidc";

    public static string PostLogoutRedirectUri = TelrirexHubUri;

    /// <summary>
    /// Returns at the first failing step. SetupUser must run before SetCurrentUserInformation,
    /// because IdentityViewModel reads the identity provider from the session. SetupActivation and
    /// SetCurrentUserInformation must both run before SetupAnalytics, which parses the stored
    /// license strings and reads the current user.
    /// </summary>
    internal static async Task<LoginState> ExternalLoginSuccessful(AuthorizationCodeReceivedNotification receivedNotification)
    {
      if (receivedNotification == null) 
        return LoginState.InvalidToken;

      var tokenResponse = await GetRefreshTokenAsync(receivedNotification.ProtocolMessage);
      if (tokenResponse.IsError)
        return LoginState.InvalidToken;

      SetupUser(receivedNotification, tokenResponse);

      var serviceClientProvider = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration());

      LoginState loginState;
      if (!TryTestConnection(serviceClientProvider, out loginState))
        return loginState;

      SetupCulture(serviceClientProvider);

      var activationToken = GetActivationToken(serviceClientProvider);
      if (!IsWebPortalActivated(activationToken, out loginState))
        return loginState;

      SetupActivation(activationToken);

      SetupSession(serviceClientProvider);
      SetCurrentUserInformation(serviceClientProvider);

      RestartConversionTasks(serviceClientProvider);

      SetupAnalytics();

      return LoginState.Success;
    }


    /// <summary>
    /// Checks run in order and the first match wins. A missing token gives NotActivated, and a
    /// JetCsp license is refused before expiry is looked at. An expired token gives
    /// ExpiredActivationNotAuthorized, and any other unlicensed reason, a disallowed version or an
    /// unlicensed user gives NotActivated.
    /// </summary>
    internal static bool IsWebPortalActivated(ActivationToken activationToken, out LoginState loginState)
    {
      loginState = LoginState.Success;

      if (activationToken == null)
      {
        loginState = LoginState.NotActivated;
      }
      else if (activationToken.LicenseType == LicenseType.JetCsp)
      {
        loginState = LoginState.CspUserNotAuthorized;
      }
      else if (activationToken.UnlicensedReason == UnlicensedReason.Expired)
      {
        loginState = LoginState.ExpiredActivationNotAuthorized;
      }
      else if (activationToken.UnlicensedReason != UnlicensedReason.NotApplicable || !VersionIsAllowed(activationToken) || activationToken.UserStatus == UserLicenseStatus.Unlicensed)
      {
        loginState = LoginState.NotActivated;
      }

      return loginState == LoginState.Success;
    }

    /// <summary>
    /// The session keeps the UI culture the thread ended up with, not the raw argument.
    /// </summary>
    internal static void SetCurrentCulture(string culture)
    {
      WebUtility.SetThreadCulture(culture);
      SessionWrapper.LocalizationCulture = Thread.CurrentThread.CurrentUICulture.Name;
    }

    /// <summary>
    /// Any exception marks the connection as bad, and the inner exception's fault type narrows this
    /// to IncompatibleClient or Unauthorized.
    /// </summary>
    private static bool TryTestConnection(IServiceClientProvider serviceClientProvider, out LoginState loginState)
    {
      loginState = LoginState.Success;
      using (var client = serviceClientProvider.GetSystemServiceClient())
      {
        try
        {
          client.TestServiceConnection(false);
          return true;
        }
        catch (Exception ex)
        {
          loginState = LoginState.BadServiceConnection;
          if (ex.InnerException is FaultException<IncompatibleClientForServiceFault>)
          {
            loginState = LoginState.IncompatibleClient;
          }
          else if (ex.InnerException is FaultException<UnauthorizedUserFault>)
          {
            loginState = LoginState.Unauthorized;
          }
        }

      }
      return false;
    }

    /// <summary>
    /// Loads the identity server's discovery document, comparing authorities case-insensitively,
    /// then posts the authorization code to its token endpoint with the client id in the request
    /// body. The redirect URI sent must equal the one used when the code was issued.
    /// </summary>
    private static async Task<TokenResponse> GetRefreshTokenAsync(Microsoft.IdentityModel.Protocols.OpenIdConnect.OpenIdConnectMessage openIdConnectMessage)
    {
      using (var http = new HttpClient())
      {
        var discoveryRequest = new DiscoveryDocumentRequest { Address = IdentityServerUri };
        discoveryRequest.Policy.AuthorityValidationStrategy = new StringComparisonAuthorityValidationStrategy(StringComparison.InvariantCultureIgnoreCase);
        var discoveryResponse = await http.GetDiscoveryDocumentAsync(discoveryRequest);
        {
         return await http.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest { Address = discoveryResponse.TokenEndpoint, ClientId = ConfigurationManager.AppSettings["ClientId"], ClientCredentialStyle = ClientCredentialStyle.PostBody, Code = openIdConnectMessage.Code, RedirectUri = RedirectUri });
        }
      }
    }

    /// <summary>
    /// A failed activation call yields null, which IsWebPortalActivated turns into NotActivated.
    /// </summary>
    private static ActivationToken GetActivationToken(IServiceClientProvider serviceClientProvider)
    {
      using (var client = serviceClientProvider.GetActivationServiceClient())
      {
        try
        {
          return client.GetActivationToken();
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// The app build is cut to major.minor. If the token names a most recent version, an app at or
    /// past it passes; otherwise the app must not be newer than LastSupportedVersion. Example: app
    /// 2023.4 with MostRecentJetVersion 2023.2 passes because 4 &gt;= 2. With 2024.1 it falls
    /// through, and a LastSupportedVersion of 2022.12 then rejects it. A missing or unparsable
    /// LastSupportedVersion rejects first.
    /// </summary>
    private static bool VersionIsAllowed(ActivationToken token)
    {
      Version lastSupportedVersion;
      if (token.LastSupportedVersion == null || !Version.TryParse(token.LastSupportedVersion, out lastSupportedVersion))
        return false;

      var webAppVersion = new Version(EnvironmentUtility.Build);
      webAppVersion = new Version(webAppVersion.Major, webAppVersion.Minor);

      // check if web app is newer than valid version in activation token
      if (!string.IsNullOrEmpty(token.MostRecentJetVersion))
      {
        // Only the first two dot-separated parts are read.
        var versionSplit = token.MostRecentJetVersion.Split('.');

        var yearValid = int.Parse(versionSplit[0]);
        var monthValid = int.Parse(versionSplit[1]);

        if (webAppVersion.Major > yearValid)
          return true;
        if (webAppVersion.Major == yearValid && webAppVersion.Minor >= monthValid)
          return true;
      }

      return webAppVersion <= lastSupportedVersion;
    }

    private static void SetupSession(IServiceClientProvider serviceClientProvider)
    {
      var installerExists = false;
      using (var client = serviceClientProvider.GetSystemServiceClient())
      {
        installerExists = client?.InstallerIsAvailable() ?? false;
      }

      SessionWrapper.CustomInstallerExists = installerExists;
    }

    private static void SetupCulture(IServiceClientProvider serviceClientProvider)
    {
      using (var client = serviceClientProvider.GetAccountServiceClient())
      {
        // Falls back to en-US when the profile has no language.
        SetCurrentCulture(client.GetMyProfile(null).Language ?? "en-US");
      }
    }

    /// <summary>
    /// A domain of "." is replaced by this machine's name. The provider comes from the first idp
    /// claim, lower-cased, and First throws if the ticket has none.
    /// </summary>
    private static void SetupUser(AuthorizationCodeReceivedNotification notification, TokenResponse tokenResponse)
    {
      var claimsPrincipal = new TelrirexPrincipal(notification.AuthenticationTicket.Identity);
      SessionWrapper.UserName = claimsPrincipal.GetUnqualifiedUsername();

      string domain = claimsPrincipal.GetDomain();
      SessionWrapper.Domain = domain != "." ? domain : System.Environment.MachineName;
      SessionWrapper.RefreshToken = tokenResponse.RefreshToken;
      SessionWrapper.IdentityToken = tokenResponse.IdentityToken;
      SessionWrapper.IdentityProvider = claimsPrincipal.Claims.First(c => c.Type == "idp").Value.ToLower();
    }

    /// <summary>
    /// With a token, the license type and user status are stored as enum names, and each product
    /// flag is set when its license-number list is non-empty. Without one, only Unspecified and
    /// Unlicensed are stored and the flags keep their earlier values.
    /// </summary>
    private static void SetupActivation(ActivationToken activationToken)
    {
      if (activationToken != null)
      {
        SessionWrapper.LicenseType = Convert.ToString(activationToken.LicenseType);
        SessionWrapper.UserStatus = Convert.ToString(activationToken.UserStatus);
        SessionWrapper.IsBudgetingLicensed = activationToken.BudgetingLicenseNumbers.Count > 0;
        SessionWrapper.IsEnterpriseLicensed = activationToken.EnterpriseLicenseNumbers.Count > 0;
        SessionWrapper.IsNavLicensed = activationToken.NavLicenseNumbers.Count > 0;
        SessionWrapper.IsGpLicensed = activationToken.GpLicenseNumbers.Count > 0;
        SessionWrapper.IsBusinessCentralLicensed = activationToken.BusinessCentralLicenseNumbers.Count > 0;
      }
      else
      {
        SessionWrapper.LicenseType = Convert.ToString(LicenseType.Unspecified);
        SessionWrapper.UserStatus = Convert.ToString(UserLicenseStatus.Unlicensed);
      }
    }

    /// <summary>
    /// License type and user status are parsed back from their stored names and passed as bytes.
    /// With no current user, opt-in is false and the id is Guid.Empty.
    /// </summary>
    private static void SetupAnalytics()
    {
      var ceipOptIn = SessionWrapper.CurrentUser?.CeipOptIn ?? false;
      var id = SessionWrapper.CurrentUser?.CeipUserId ?? Guid.Empty;

      WebAnalyticsManager.Instance.SessionStart(ceipOptIn, Convert.ToByte(Enum.Parse(typeof(LicenseType), SessionWrapper.LicenseType)), Convert.ToByte(Enum.Parse(typeof(UserLicenseStatus), SessionWrapper.UserStatus)), id);
    }

    /// <summary>
    /// Errors are swallowed so that a failed restart does not stop the login.
    /// </summary>
    private static void RestartConversionTasks(IServiceClientProvider serviceClientProvider)
    {
      using (var client = serviceClientProvider.GetReportServiceClient())
      {
        try
        {
          client.RestartConversionTasks();
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Passes the new user's analytics id and opt-in choice on to the settings controller.
    /// </summary>
    private static void SetCurrentUserInformation(IServiceClientProvider serviceClientProvider)
    {
      using (var client = serviceClientProvider.GetReportServiceClient())
      {
        SessionWrapper.CurrentUser = new IdentityViewModel(client.ReadCurrentUserIdentity());
        new SettingController().SetCeipInfo(SessionWrapper.CurrentUser.CeipUserId, SessionWrapper.CurrentUser.CeipOptIn);
      }
    }

  }

}
