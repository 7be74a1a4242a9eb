/*
 * Gets MSAL access tokens for a data source and returns them wrapped in
 * AuthenticationResultWrapper. Each public method builds a fresh public or confidential client,
 * using an authority from GetAuthority and a redirect URI, and connects its user token cache to
 * TokenCacheHelper with the shared settings. Where an account id is given, the token methods first
 * try a silent token from that cache. Failing that, they fall back to an interactive,
 * authorization-code or username/password login. Async MSAL calls are blocked on with .Result, so
 * errors usually arrive inside AggregateException, which is why inner exceptions are inspected.
 */
using Telrirex.Data.Shared.Dialogs;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Telrirex.Data.Shared.Wrappers
{
	public class AuthenticationContextWrapper : IAuthenticationContextWrapper
	{
		private readonly JetSettingsForMsal myMsalSettings = null;
		private readonly DataSourceType myDataSourceType;
		/// <summary>
		/// Redirect used by the public clients except when isFandSCConnection is set in
		/// GetAccessToken or SignOut.
		/// </summary>
		private readonly string myRedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
		private readonly string myRedirectUri_FandSC = "https://www.redirect-partner.example";
		private readonly string microsoftAuthenticationEndpoint = "https://login.microsoftonline.com";
		private readonly string dynamics365PublicCloudAuthenticationEndpoint_Organizations = "https://login.microsoftonline.com/organizations/oauth2/authorize";
		private readonly string dynamics365PublicCloudAuthenticationEndpoint_Common = "https://login.microsoftonline.com/common/oauth2/authorize";
		/// <summary>
		/// GetAuthority fills {0} with the tenant.
		/// </summary>
		private readonly string dynamics365PublicCloudAuthenticationEndpoint_Tenant = "https://login.microsoftonline.com/{0}/oauth2/authorize";
		public AuthenticationContextWrapper(JetSettingsForMsal msalSettings, DataSourceType dataSourceType)
		{
			myMsalSettings = msalSettings;
			myDataSourceType = dataSourceType;
		}
		/// <summary>
		/// Tries a silent token for the cached account named by microsoft365UserAccountId, falling
		/// back to Reauthenticate when there is no such account or MSAL needs user interaction.
		/// With isFandSCConnection the tenant argument becomes the resource host for the scope, and
		/// the authority is built with an empty tenant.
		/// </summary>
		public IAuthenticationResultWrapper GetAccessToken(string clientId, string tenant, string microsoft365UserAccountId = "", bool interactiveLogin = true, bool isFandSCConnection = false, bool throwException = false, string[] customScope = null)
		{
			IEnumerable<string> scope = (customScope == null) ? GetScope(isFandSCConnection, tenant) : customScope.ToList<string>();
			try
			{
				IPublicClientApplication? app = PublicClientApplicationBuilder.Create(clientId)
					.WithAuthority(new Uri(GetAuthority(isFandSCConnection ? "" : tenant)), true)
					.WithRedirectUri(isFandSCConnection ? myRedirectUri_FandSC : myRedirectUri)
					.Build();
				TokenCacheHelper.EnableSerialization(app.UserTokenCache, myMsalSettings);
				IAccount? account = String.IsNullOrEmpty(microsoft365UserAccountId) ? null : app.GetAccountAsync(microsoft365UserAccountId).Result;

				if (account != null)
				{
					try
					{
						return new AuthenticationResultWrapper(app.AcquireTokenSilent(scope, account).ExecuteAsync().Result);
					}
					catch (Exception ee)
					{
						JetLogger.Instance.Log(ee);
						// The inner exception is checked too because .Result wraps MSAL errors in
						// AggregateException; any other silent failure is rethrown to the outer
						// catch.
						if (ee is MsalUiRequiredException || ee.InnerException is MsalUiRequiredException)
						{
							return Reauthenticate(app, interactiveLogin, scope);
						}
						throw;
					}
				}
				else
				{
					return Reauthenticate(app, interactiveLogin, scope);
				}
			}
			catch (Exception ex)
			{
				// With throwException false the error is only logged and the method returns null.
				HandleException(throwException, ex);
			}
			return null;
		}

		/// <summary>
		/// Exchanges an authorization code for a token with a confidential client, using the
		/// default scope unless customScope is given. Every failure is rethrown as
		/// NavWebServiceOffice365AuthCodeToAccessTokenException carrying ex.InnerException, which
		/// for errors surfacing through .Result is the MSAL error itself.
		/// </summary>
		public IAuthenticationResultWrapper GetAccessTokenByCode(string authorizationCode, string redirectUri, string clientId, string clientSecret, string tenant, string[] customScope = null)
		{
			try
			{
				IEnumerable<string> scope = (customScope == null) ? GetScope() : customScope.ToList<string>();
				var app = ConfidentialClientApplicationBuilder.Create(clientId)
					.WithAuthority(new Uri(GetAuthority(tenant)), true)
					.WithRedirectUri(redirectUri)
					.WithClientSecret(clientSecret)
					 .Build();
				TokenCacheHelper.EnableSerialization(app.UserTokenCache, myMsalSettings);

				return new AuthenticationResultWrapper(app.AcquireTokenByAuthorizationCode(scope, authorizationCode).ExecuteAsync().Result);
			}
			catch (Exception ex)
			{
				throw new NavWebServiceOffice365AuthCodeToAccessTokenException(ex.InnerException);
			}
		}

		/// <summary>
		/// The tenant argument is not used; the authority is always the organizations endpoint. A
		/// cached account gets a silent token, otherwise the username/password flow runs; a failed
		/// silent call does not fall back to the password.
		/// </summary>
		public IAuthenticationResultWrapper GetUserNamePasswordToken(string clientId, string tenant, string userName, string password, string microsoft365UserAccountId, bool throwException = false)
		{
			try
			{
				IPublicClientApplication? app = PublicClientApplicationBuilder.Create(clientId)
				   .WithAuthority(new Uri("https://login.microsoftonline.com/organizations"), true)
					.WithRedirectUri(myRedirectUri)
					.Build();
				TokenCacheHelper.EnableSerialization(app.UserTokenCache, myMsalSettings);
				IAccount? account = String.IsNullOrEmpty(microsoft365UserAccountId) ? null : app.GetAccountAsync(microsoft365UserAccountId).Result;

				if (account != null)
				{
					return new AuthenticationResultWrapper(app.AcquireTokenSilent(GetScope(), account).ExecuteAsync().Result);
				}
				else
				{
					return new AuthenticationResultWrapper(app.AcquireTokenByUsernamePassword(GetScope(), userName, password).ExecuteAsync().Result);
				}
			}
			catch (Exception ex)
			{
				HandleException(throwException, ex);
			}
			return null;
		}

		/// <summary>
		/// Without a client secret this defers to GetAccessToken as a public client with
		/// interactive login off, so no prompt appears and errors give null. With a secret it tries
		/// a silent token, logging and swallowing any error. If none results and MsalCaller is
		/// Extension, the login dialog runs; otherwise null is returned.
		/// </summary>
		public IAuthenticationResultWrapper GetAccessTokenByUserAccountId(string userAccountId, string clientId, string clientSecret, string tenant, string redirectUri, string[] customScope = null)
		{
			if (string.IsNullOrEmpty(clientSecret))
			{
				return GetAccessToken(clientId, tenant, userAccountId, false, customScope: customScope);
			}
			if (string.IsNullOrEmpty(redirectUri))
				redirectUri = myMsalSettings.RedirectUri;

			AuthenticationResultWrapper accessTokenResult = null;
			try
			{
				IEnumerable<string> scope = (customScope == null) ? GetScope() : customScope.ToList<string>();
				var app = ConfidentialClientApplicationBuilder.Create(clientId)
					.WithAuthority(new Uri(GetAuthority(tenant)), true)
					.WithRedirectUri(redirectUri)
					.WithClientSecret(clientSecret)
					 .Build();
				TokenCacheHelper.EnableSerialization(app.UserTokenCache, myMsalSettings);
				IAccount? account = String.IsNullOrEmpty(userAccountId) ? null : app.GetAccountAsync(userAccountId).Result;

				if (account != null)
				{
					
					accessTokenResult = new AuthenticationResultWrapper(app.AcquireTokenSilent(scope, account).ExecuteAsync().Result);
				}

			}
			catch (Exception ex)
			{
				JetLogger.Instance.Log(ex);
			}
			if (accessTokenResult == null)
			{
				if (myMsalSettings.MsalCaller == Caller.Extension)
				{
					// The cast holds because a non-null result can only come from
					// GetAccessTokenByCode, which builds an AuthenticationResultWrapper; its
					// exceptions are outside the try and reach the caller.
					accessTokenResult = (AuthenticationResultWrapper)InitiateInteractiveConfidentialClientLogin(clientId, clientSecret, tenant, redirectUri, customScope);
				}
			}
			return accessTokenResult;
		}

		private IAuthenticationResultWrapper InitiateInteractiveConfidentialClientLogin(string clientId, string clientSecret, string tenant, string redirectUri, string[] customScope = null)
		{
			string authorizationCode = string.Empty;
			// The dialog runs on its own single-threaded apartment thread while the caller blocks
			// on Join until it closes; an empty AuthorizationCode afterwards yields null.
			Thread thread = new Thread(() =>
			{
				var loginForm = new MsalLoginDialog(redirectUri, clientId);
				loginForm.ShowDialog();
				authorizationCode = loginForm.AuthorizationCode;
				loginForm.Dispose();

			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			if (!String.IsNullOrEmpty(authorizationCode))
			{
				return GetAccessTokenByCode(authorizationCode, redirectUri, clientId, clientSecret, tenant, customScope);
			}
			return null;
		}

		/// <summary>
		/// Asks MSAL to remove the cached account; any error is ignored.
		/// </summary>
		public void SignOut(string clientId, string tenant, string microsoft365UserAccountId, bool isFandSCConnection = false)
		{
			try
			{
				IPublicClientApplication? publicClientApplication = PublicClientApplicationBuilder.Create(clientId)
					.WithAuthority(new Uri(GetAuthority(isFandSCConnection ? "" : tenant)), true)
					.WithRedirectUri(isFandSCConnection ? myRedirectUri_FandSC : myRedirectUri)
					.Build();
				TokenCacheHelper.EnableSerialization(publicClientApplication.UserTokenCache, myMsalSettings);
				IAccount? account = (publicClientApplication.GetAccountAsync(microsoft365UserAccountId)).Result;
				if (account != null)
					publicClientApplication.RemoveAsync(account);
			}
			catch { }
		}

		/// <summary>
		/// Looks only in the token cache for the account and requests no token; any error counts as
		/// not logged in.
		/// </summary>
		public bool IsLoggedIn(string clientId, string tenant, string microsoft365UserAccountId, bool isFandSCConnection = false)
		{
			try
			{
				IPublicClientApplication? app = PublicClientApplicationBuilder.Create(clientId)
					.WithAuthority(new Uri(GetAuthority(isFandSCConnection ? "" : tenant)), true)
					.WithRedirectUri(myRedirectUri)
					.Build();
				TokenCacheHelper.EnableSerialization(app.UserTokenCache, myMsalSettings);
				IAccount account = app.GetAccountAsync(microsoft365UserAccountId).Result;

				if (account != null)
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		private List<string> GetScope(bool isFandSCConnection = false, string tenant = "")
		{
			if (isFandSCConnection)
			{
				if (!tenant.StartsWith("https://"))
				{
					tenant = "https://" + tenant;
				}
				return new List<string> { tenant + (tenant.EndsWith("/") ? "" : "/") + ".default" };
			}
			else
				return new List<string> { "https://api.businesscentral.dynamics.com/.default" };
		}

		private string GetAuthority(string tenant = "")
		{
			if (myDataSourceType == DataSourceType.BusinessCentralWebServicesCloud || myDataSourceType == DataSourceType.SynapseWithFandSC)
			{
				if (string.IsNullOrEmpty(tenant))
				{
					return myDataSourceType == DataSourceType.SynapseWithFandSC ? dynamics365PublicCloudAuthenticationEndpoint_Organizations : dynamics365PublicCloudAuthenticationEndpoint_Common;
				}
				return string.Format(dynamics365PublicCloudAuthenticationEndpoint_Tenant, tenant);
			}
			return microsoftAuthenticationEndpoint + (String.IsNullOrEmpty(tenant) ? "" : "/" + tenant);
		}

		/// <summary>
		/// Returns null without prompting when interactiveLogin is false; an interactive failure is
		/// logged and rethrown.
		/// </summary>
		private AuthenticationResultWrapper Reauthenticate(IPublicClientApplication publicClient, bool interactiveLogin, IEnumerable<string> scope)
		{
			if (!interactiveLogin)
			{
				return null;
			}

			try
			{
				return new AuthenticationResultWrapper(publicClient.AcquireTokenInteractive(scope).ExecuteAsync().Result);
			}
			catch (Exception ex)
			{
				JetLogger.Instance.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Always logs, and rethrows only when throwException is set. A top-level MsalException is
		/// rebuilt from its code and message alone. Known inner MSAL errors are mapped:
		/// parsing_wstrust_response_failed becomes multifactor_authentication_failed, and
		/// authentication_canceled gets the localized cancel message. ConsentRequired keeps the
		/// outer message, and everything else becomes MsalGeneralError.
		/// </summary>
		private void HandleException(bool throwException, Exception ex)
		{
			JetLogger.Instance.Log(ex);
			if (throwException)
			{
				if (ex is MsalException)
				{
					var msalProcessed = ex as MsalException;
					throw new MsalException(msalProcessed.ErrorCode, msalProcessed.Message);
				}
				else if (ex.InnerException != null)
				{
					if ((ex.InnerException as MsalClientException)?.ErrorCode == "parsing_wstrust_response_failed")
					{
						throw new MsalException("multifactor_authentication_failed", ex.Message);
					}
					else if ((ex.InnerException as MsalClientException)?.ErrorCode == "authentication_canceled")
					{
						throw new MsalException("authentication_canceled", StringResources.Office365LoginCancelledMessage);
					}
					else if ((ex.InnerException as MsalUiRequiredException)?.Classification == UiRequiredExceptionClassification.ConsentRequired)
					{
						throw new MsalException("ConsentRequired", ex.Message);
					}
				}
				throw new MsalException("MsalGeneralError", ex.Message);
			}
		}
	}
}
