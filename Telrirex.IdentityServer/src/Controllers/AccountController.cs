/*
 * Runs the interactive sign-in pages of an IdentityServer host. The GET Login action shows the
 * form, and the POST checks the configured authentication type to choose between validating
 * credentials with the account service client and a Windows logon through WinApi.LogonUser. Both
 * paths wrap the verified user in a claims resolver and pass it to the login director's
 * ExecuteLoginFlow. The resulting principal is signed into the external cookie scheme before a
 * redirect to the External controller's Callback. The link actions attach an Office365 login
 * record to the account that a Windows logon identifies, and Logout clears the cookie and follows
 * the post-logout redirect.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using IdentityServer4;
using IdentityServer4.Models;
using IdentityServer4.Services;
using BelviDor.Accounts.Client;
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.Exceptions;
using Telrirex.IdentityServer.Extensions;
using Telrirex.IdentityServer.Services;
using Telrirex.IdentityServer.ViewModels;
using GartaDex;
using GartaDex.DomainManagement;
using GartaDex.Identity;
using GartaDex.Resources;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer.Controllers
{
    /// <summary>
    /// Marks every action as reachable without an authenticated user, which the login and logout
    /// pages need before any session exists.
    /// </summary>
    [AllowAnonymous]
    public class AccountController : Controller
    {
        /// <summary>
        /// Dependencies supplied through the constructor; being readonly, none is replaced after
        /// construction.
        /// </summary>
        private readonly IIdentityServerInteractionService myInteraction;
        private readonly IConfiguration myConfiguration;
        private readonly ILoginDirector myLoginDirector;
        private readonly IJetAccountServiceClientProvider myServiceClientProvider;
        private readonly ILogger<AccountController> myLogger;

        public AccountController(
            IIdentityServerInteractionService interaction,
            IConfiguration configuration,
            ILoginDirector loginDirector,
            IJetAccountServiceClientProvider serviceClientProvider,
            ILogger<AccountController> logger)
        {
            myInteraction = interaction;
            myConfiguration = configuration;
            myLoginDirector = loginDirector;
            myServiceClientProvider = serviceClientProvider;
            myLogger = logger;
        }

        [HttpGet]
        public async Task<IActionResult> Login(string returnUrl, string errorMessage, LoginExceptionType type)
        {
            // If we can't get a return url to return the user too, just return to the default page
            if (String.IsNullOrEmpty(returnUrl)) return Redirect("/");

            // Resolves the return URL to its pending authorization request; when it isn't one,
            // context is null and the null-conditional below makes isAccountCenter false.
            var context = await myInteraction.GetAuthorizationContextAsync(returnUrl);
            // True only when the request belongs to this one fixed client id and an error message
            // was passed in; with no error it stays false.
            bool isAccountCenter = context?.ClientId == "5DDCFF15-7B9D-4358-A233-B7CF3202EFC9" && !String.IsNullOrEmpty(errorMessage);
            // Tells the view that the earlier attempt failed with the InvalidJstUser exception
            // type.
            bool invalidJstUser = type == LoginExceptionType.InvalidJstUser;
            return View(new LoginViewModel(myConfiguration, returnUrl, errorMessage, isAccountCenter, invalidJstUser, isLinkAccount: false));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginSubmitViewModel model)
        {
            // Jet sends the credentials to the account service; any other configured value falls
            // back to a Windows logon.
            if (myConfiguration.GetAuthenticationType() == ServiceAuthenticationType.Jet)
                return await DoJetAccountLogin(model);

            return await DoWindowsLogin(model);
        }

        //
        // GET /Account/Logout
        [HttpGet]
        public async Task<IActionResult> Logout(string logoutId)
        {
            var logoutRequest = await myInteraction.GetLogoutContextAsync(logoutId);
            // An empty PostLogoutRedirectUri sends the user to the site root instead.
            string redirectUri = String.IsNullOrEmpty(logoutRequest.PostLogoutRedirectUri) ? "/" : logoutRequest.PostLogoutRedirectUri;
            await HttpContext.SignOutAsync();
            return Redirect(redirectUri);
        }

        [HttpGet]
        [Authorize(AuthenticationSchemes = "idsrv.external")]
        public IActionResult LinkWindowsAccount(string returnUrl)
        {
            // Reuses the Login view with isLinkAccount set and no error, so the form appears in
            // linking mode.
            return View("Login", new LoginViewModel(myConfiguration, returnUrl, null, false, false, true));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(AuthenticationSchemes = "idsrv.external")]
        public async Task<IActionResult> LinkWindowsAccount(LoginSubmitViewModel model)
        {
            // Same Windows logon as a normal login; on failure DoWindowsLogin reads this action's
            // name to keep the re-shown form in linking mode.
            return await DoWindowsLogin(model);
        }

        [HttpPost]
        [Authorize(AuthenticationSchemes = "idsrv.external")]
        public async Task<JsonResult> TryLinkWindowsAccount([FromBody]LoginSubmitViewModel model)
        {
            myLogger.LogDebug("Doing LinkWindowsAccount for user '{0}'", model.Username);

            // One response object reports the outcome: ErrorMessage on failure,
            // ExistingLoginUsername when a link exists and no override was asked for, otherwise
            // CurrentLoginUsername after the link is written.
            var viewModel = new LinkAccountViewModel();

            if (!TryLoginUser(model, out var token))
            {
                // The message depends on the last Win32 error, so this must run right after the
                // failed logon, before other native calls can change that code.
                viewModel.ErrorMessage = GetInvalidCredentialsErrorMessage();
                return Json(viewModel);
            }
            // The using blocks dispose the logon token and the service client on every return path
            // below.
            using (token)
            using (var client = await myServiceClientProvider.GetServiceToServiceAccountServiceClientAsync())
            {
                // Validate JST User
                var windowsIdentity = token.ToNewIdentity();
                var claimsResolver = new ActiveDirectoryClaimsResolver(windowsIdentity);
                // Only users the login director accepts as JST users may be linked; others get the
                // authorization-failed message.
                var userValidationModel = await myLoginDirector.ValidateJstUser(claimsResolver, ServiceAuthenticationType.Windows, model.Culture);
                if (!userValidationModel.IsJstUser)
                {
                    viewModel.ErrorMessage = StringResources.AuthorizationFailedMessage;
                    return Json(viewModel);
                }

                var partiallyAuthenticatedO365Identity = await HttpContext.AuthenticateAsync("idsrv.external");
                // The Office365 username comes from the properties of the partial sign-in under
                // the external scheme, stored under the key link_windows_account.
                var username = partiallyAuthenticatedO365Identity.Properties.Items["link_windows_account"];

                myLogger.LogDebug("Using O365 Username '{0}'", username);
                viewModel.CurrentLoginUsername = username;
                // Unless an override was requested, an existing Office365 login with a non-empty
                // username stops here and is reported back instead of being replaced.
                if (!model.OverrideOffice365Link)
                {
                    var existingLogin = userValidationModel.UserModel.Logins.FirstOrDefault(l => l.AuthenticationType == ServiceAuthenticationType.Office365.ToDataMemberString());
                    if (existingLogin != null && !String.IsNullOrEmpty(existingLogin.Username))
                    {
                        viewModel.ExistingLoginUsername = existingLogin.Username;
                        return Json(viewModel);
                    }
                }
                // New Office365 login record that ties the external username to the account found
                // by the Windows logon.
                var login = new BelviDor.Accounts.Shared.LoginModel
                {
                    AuthenticationType = ServiceAuthenticationType.Office365.ToDataMemberString(),
                    Username = username
                };
                // At this point, we're at a place where we can "link" the accounts. 
                // we can override any existing login as well, since the identity providers share a scope key.
                client.UpsertUserLogin(userValidationModel.UserModel.Uuid, login);
                return Json(viewModel);
            }
        }

        private async Task<IActionResult> DoWindowsLogin(LoginSubmitViewModel model)
        {
            myLogger.LogDebug("Doing WindowsLogin for user '{0}'", model.Username);
            if (TryLoginUser(model, out var token))
            {
                using (token)
                {
                    // Fetch the resolver
                    var windowsIdentity = token.ToNewIdentity();
                    return await ProcessWindowsLoginAsync(model, windowsIdentity);
                }
            }
            else
            {
                var error = GetInvalidCredentialsErrorMessage();
                // Both the Login and the LinkWindowsAccount POSTs arrive here, so the action name
                // decides whether the re-shown form stays in linking mode.
                var isLinking = ControllerContext.ActionDescriptor.ActionName == nameof(LinkWindowsAccount);
                return View("Login", new LoginViewModel(myConfiguration, model.ReturnUrl, error, false, false, isLinking));
            }
        }

        private async Task<IActionResult> DoJetAccountLogin(LoginSubmitViewModel model)
        {
            myLogger.LogDebug("Doing JetAccountLogin for user '{0}'", model.Username);
            using (var client = await myServiceClientProvider.GetServiceToServiceAccountServiceClientAsync())
            {
                // The account service checks username and password; the returned UserModel is the
                // source of the Jet claims on success.
                var validation = await client.ValidateLogin(new BelviDor.Accounts.Shared.CredentialsValidationRequestModel { Username = model.Username, Password = model.Password });
                if (!validation.CredentialsAreValid)
                {
                    // A failed check re-shows the Login form with the invalid-account message and
                    // no linking mode.
                    return View("Login", new LoginViewModel(myConfiguration, model.ReturnUrl, StringResources.InvalidAccountMessageV3, false, false, false));
                }

                // Fetch the resolver
                var claimsResolver = new JetAccountClaimsResolver(validation.UserModel);
                // ExecuteLoginFlow builds the principal from the resolver, tagged with the Jet
                // authentication type and the submitted culture.
                var principal = await myLoginDirector.ExecuteLoginFlow(claimsResolver, ServiceAuthenticationType.Jet, model.Culture);
                return await SignInExternalCookieAuthenticationSchemeAsync(principal, model.ReturnUrl);
            }
        }

        private bool TryLoginUser(LoginSubmitViewModel model, out SafeTokenHandle token)
        {
            // Passes the submitted user, domain and password with fixed values 8 and 3; on success
            // the caller owns the token and must dispose it.
            return WinApi.LogonUser(model.Username, model.Domain, model.Password, 8, 3, out token);
        }

        /// <summary>
        /// Process the inbound Windows Auth user, check if they are JST, and issue the token on success. Send error otherwise
        /// </summary>
        /// <param name="model">Submitted login data</param>
        /// <param name="windowsIdentity">Identity of the logged on Windows user</param>
        /// <returns></returns>
        private async Task<IActionResult> ProcessWindowsLoginAsync(LoginSubmitViewModel model, System.Security.Principal.WindowsIdentity windowsIdentity)
        {
            // Active Directory claims for the logged-on Windows user feed the same login flow used
            // for Jet accounts, tagged as Windows.
            var claimsResolver = new ActiveDirectoryClaimsResolver(windowsIdentity);
            var principal = await myLoginDirector.ExecuteLoginFlow(claimsResolver, ServiceAuthenticationType.Windows, model.Culture);
            return await SignInExternalCookieAuthenticationSchemeAsync(principal, model.ReturnUrl);
        }

        private async Task<IActionResult> SignInExternalCookieAuthenticationSchemeAsync(JetPrincipal principal, String returnUrl)
        {
            // Keeps the original return URL under callback_returnUrl in the cookie's properties,
            // with RedirectUri pointing at the External action.
            var props = new AuthenticationProperties
            {
                RedirectUri = Url.Action("External"),
                Items =
                {
                    { "callback_returnUrl", returnUrl },
                }
            };
            // Signs the principal into IdentityServer's external cookie scheme rather than the
            // main session, leaving the final sign-in to the callback.
            await HttpContext.SignInAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme, principal, props);

            // Redirects to the External controller's Callback action, where the external cookie is
            // read back.
            return RedirectToAction("Callback", "External");
        }

        private string GetInvalidCredentialsErrorMessage()
        {
            // Reads the code left by the last native call that set the error; for example, any
            // nonzero code gives InvalidAccountMessageV3, while zero gives UnknownErrorMessage.
            var win32ErrorCode = Marshal.GetLastWin32Error();
            if (win32ErrorCode != default(Int32))
            {
                return StringResources.InvalidAccountMessageV3;
            }
            return StringResources.UnknownErrorMessage;
        }
    }
}
