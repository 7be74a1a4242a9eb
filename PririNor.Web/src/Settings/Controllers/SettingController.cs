using Telrirex.Analytics;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Areas.Settings.Models;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Client.ErrorInterfaces;
using GartaDex;
using GartaDex.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;

namespace PririNor.Web.Areas.Settings.Controllers
{
    [Authorize]
    [Helpers.SessionExpired]
    [Obfuscation(Exclude = true)]
    public class SettingController : PririNor.Web.Controllers.NimbusControllerBase
    {
        /// <summary>
        ///     The General View.
        /// </summary>
        public const string GeneralView = "General";

        /// <summary>
        ///     The Email View.
        /// </summary>
        public const string EmailView = "Email";

        /// <summary>
        ///     The Smtp View.
        /// </summary>
        public const string SmtpView = "Smtp";

        /// <summary>
        ///     The Storage View.
        /// </summary>
        public const string StorageView = "Storage";

        /// <summary>
        ///     The AppPermissions View.
        /// </summary>
        public const string AppPermissionsView = "AppPermissions";

        /// <summary>
        ///     The Settings View.
        /// </summary>
        private const string SettingsView = "Settings";

        /// <summary>
        ///     Uses a server-generated view that is returned in a partial view or full view depending on the request.
        /// </summary>
        /// <param name="returnPartial">
        ///     True to return the view with a partial layout; otherwise, false to return a full view
        ///     with a layout.
        /// </param>
        /// <returns>An <see cref="ActionResult" />.</returns>
        public ActionResult General(bool returnPartial = false)
        {
            var viewModel = new GeneralSettingsViewModel(GeneralView);
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                viewModel.ReportOpenType = serviceClient.ReadGeneralSettings().ReportOpenType;
            }

            return GetView(returnPartial, GeneralView, viewModel);
        }

        /// <summary>
        ///     Uses a server generated view that is returned in a partial view or full view depending on the request.
        /// </summary>
        /// <param name="returnPartial">
        ///     True to return the view with a partial layout; otherwise, false to return a full view
        ///     with a layout.
        /// </param>
        /// <returns>An <see cref="ActionResult" />.</returns>
        public ActionResult Email(bool returnPartial = false)
        {
            var viewModel = new EmailSettingsViewModel(EmailView);
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                var smtpSettings = serviceClient.ReadSmtpSettings();
                viewModel.Port = smtpSettings.Port;
                viewModel.SendTimeout = smtpSettings.SendTimeout / 1000;
                viewModel.Server = smtpSettings.Server;
                viewModel.UseSsl = smtpSettings.UseSsl;
                viewModel.FromEmailAddress = smtpSettings.GetDecryptedSmtpFrom();
                viewModel.Username = smtpSettings.GetDecryptedSmtpUsername();
                viewModel.HasPassword = smtpSettings.HasSmtpPassword;
                viewModel.IsSmtpConfigured = serviceClient.IsSmtpConfigured();
            }

            return GetView(returnPartial, EmailView, viewModel);
        }

        /// <summary>
        ///     Returns a server-generated view.
        /// </summary>
        /// <param name="returnPartial">
        ///     True to return the view with a partial layout; otherwise, false to return a full view
        ///     with a layout.
        /// </param>
        public ActionResult Storage(bool returnPartial = false)
        {
            return GetView(returnPartial, StorageView, new DefaultSettingsViewModel(StorageView));
        }

        /// <summary>
        ///     Returns a server-generated view.
        /// </summary>
        /// <param name="returnPartial">
        ///     True to return the view with a partial layout; otherwise, false to return a full view
        ///     with a layout.
        /// </param>
        public ActionResult AppPermissions(bool returnPartial = false)
        {
            return GetView(returnPartial, AppPermissionsView,
                new DefaultSettingsViewModel(AppPermissionsView));
        }

        /// <summary>
        ///     A controller Action that saves a user's smtp settings.
        /// </summary>
        /// <param name="viewModel">A SmtpSettingsViewModel instance.</param>
        /// <returns>An <see cref="ActionResult" /> that returns an Http Status Code of 200.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SaveEmailSettings(EmailSettingsViewModel viewModel)
        {
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                var smtpSettings = new SmtpSettings
                {
                    Server = viewModel.Server,
                    Port = viewModel.Port,
                    SendTimeout = viewModel.SendTimeout * 1000,
                    UseSsl = viewModel.UseSsl,
                    SmtpFrom = viewModel.FromEmailAddress,
                    SmtpUsername = viewModel.Username,
                    SmtpPassword = viewModel.Password
                };
                serviceClient.SaveSmtpSettings(smtpSettings);
            }

            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        /// <summary>
        ///     Sets the opted in state of a user to the CEIP.
        /// </summary>
        /// <param name="isOptingIn">Indicates the Opt In state.</param>
        [HttpPost]
        public void SetCeipOptInStatus(bool isOptingIn)
        {
            SetCeipInfo(SessionWrapper.CurrentUser.CeipUserId, isOptingIn);

            if (isOptingIn && !SessionWrapper.IsLoggingEnabled)
            {
                WebAnalyticsManager.Instance.SessionStart(isOptingIn,
                    Convert.ToByte(Enum.Parse(typeof (LicenseType), SessionWrapper.LicenseType)),
                    Convert.ToByte(Enum.Parse(typeof (UserLicenseStatus), SessionWrapper.UserStatus)),
                    SessionWrapper.CurrentUser.CeipUserId);
            }
            else if (!isOptingIn && SessionWrapper.IsLoggingEnabled)
            {
                SessionWrapper.IsLoggingEnabled = false;
                WebAnalyticsManager.Instance.SessionEnd(null);
            }
        }

        /// <summary>
        ///     Sets the opted in state of a user to the CEIP.
        /// </summary>
        /// <param name="ceipUserId">The <see cref="Guid" /> of the user.</param>
        /// <param name="isOptingIn">Indicates the Opt In state.</param>
        [HttpPost]
        public void SetCeipInfo(Guid ceipUserId, bool? isOptingIn)
        {
            SystemServiceClient serviceClient;
            if (TryGetSystemServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    if (ceipUserId == Guid.Empty)
                    {
                        SessionWrapper.CurrentUser.CeipUserId = Guid.NewGuid();
                    }
                    else
                    {
                        SessionWrapper.CurrentUser.CeipUserId = ceipUserId;
                    }

                    SessionWrapper.CurrentUser.CeipOptIn = isOptingIn;
                    var ceipInfo = new CeipInfo(SessionWrapper.CurrentUser.CeipUserId, isOptingIn);
                    serviceClient.SetCeipInfo(ceipInfo);
                }
            }
        }

        /// <summary>
        ///     Saves the online storage path.
        /// </summary>
        /// <param name="onlineStorage">The online storage path.</param>
        [HttpPost]
        public void SaveStorageSettings(string onlineStorage)
        {
            var configuration = WebConfigurationManager.OpenWebConfiguration("~");
            configuration.AppSettings.Settings.Remove("OnlineStorage");
            configuration.AppSettings.Settings.Add("OnlineStorage", onlineStorage);
            configuration.Save();
        }

        /// <summary>
        /// A controller Action that sends a test email.
        /// </summary>
        /// <returns>An <see cref="ActionResult" /> from the email test.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SendTestEmail(string to, EmailSettingsViewModel settings)
        {
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                var serviceSmtpSettings = new ServiceSmtpSettings(settings.Server, settings.Port,
                    settings.SendTimeout * 1000, settings.UseSsl);
                var userSmtpSettings = new UserSmtpSettings
                {
                    SmtpFrom = settings.FromEmailAddress,
                    SmtpUsername = settings.Username,
                    SmtpPassword = settings.Password
                };

                if (serviceClient.SendTestSmtpEmail(serviceSmtpSettings, userSmtpSettings, to,
                    StringResources.TestCaption,
                    string.Format(StringResources.TestSmtpEmailMessageV1, "Telrirex Hub")))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }

                return ActionError(StringResources.PleaseCheckYourSettingsMessage);
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     A controller Action that saves a user's general settings.
        /// </summary>
        /// <param name="reportOpenType">The method of opening Reports</param>
        /// <returns>An <see cref="ActionResult" /> that represents the result of this request.</returns>
        [HttpPost]
        public ActionResult SaveGeneralSettings(ReportOpenType reportOpenType)
        {
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                serviceClient.SaveGeneralSettings(new GeneralSettings(reportOpenType));
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     A controller Action that reads identities that match a search keyword from the DataSourceService.
        /// </summary>
        /// <param name="search">A search keyword.</param>
        /// <returns>An <see cref="ActionResult" /> that contains an array of <see cref="IdentityViewModel" /> instances.</returns>
        [HttpPost]
        public ActionResult SearchServiceUsers(string search, SecurityLevel? securityLevel,
            IdentityType? identityType)
        {
            DataSourceServiceClient serviceClient;
            if (TryGetDataSourceServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                    var savedIdentities = serviceClient.ReadIdentities()
                        .Where(i =>
                        {
                            if (securityLevel.HasValue &&
                                i.SecurityLevel != securityLevel.Value)
                            {
                                return false;
                            }

                            if (identityType.HasValue && i.Type != identityType.Value)
                            {
                                return false;
                            }

                            return true;
                        })
                        .Select(i => new IdentityViewModel(i))
                        .Where(u => string.IsNullOrEmpty(search) ||
                                    compareInfo.IndexOf(u.FullName, search,
                                        CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) > -1)
                        .ToList();

                    return Json(savedIdentities.OrderBy(u => u.FullName));
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     A controller Action to read all identities (User-Groups or Groups) for each WebPermission.
        /// </summary>
        /// <returns>An <see cref="ActionResult" /> that contains an array of <see cref="IdentityPermissionViewModel" /> instances.</returns>
        [HttpGet]
        public ActionResult ReadPermissions()
        {
            DataSourceServiceClient serviceClient;
            if (TryGetDataSourceServiceClient(out serviceClient))
            {

                var identities = serviceClient.ReadIdentitiesWithPermissions();

                var permissions = identities
                    .SelectMany(i => i.WebPermissions)
                    .Distinct()
                    .ToList()
                    .Select(p => new IdentityPermissionViewModel(p, identities
                        .Where(i => i.SecurityLevel == SecurityLevel.User && i.WebPermissions.Contains(p))
                        .Select(i => new IdentityViewModel(i))
                        .OrderBy(u => u.FullName)));

                return Json(permissions, JsonRequestBehavior.AllowGet);
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     A controller Action to read all registered identities with their permissions.
        /// </summary>
        /// <returns>An <see cref="ActionResult" /> that contains an array of <see cref="IdentityViewModel" /> instances.</returns>
        [HttpGet]
        public ActionResult ReadIdentitiesWithPermissions()
        {
            DataSourceServiceClient serviceClient;
            if (TryGetDataSourceServiceClient(out serviceClient))
            {
                var identities = serviceClient.ReadIdentitiesWithPermissions().Select(i => new IdentityViewModel
                {
                    Uuid = i.Uuid,
                    HasBudgetOwnerPermission = i.WebPermissions.Contains(PermissionType.EditBudgets),
                    HasFolderAdminPermission = i.WebPermissions.Contains(PermissionType.FolderAdmin),
                    HasReportChangeOwnerPermission = i.WebPermissions.Contains(PermissionType.ReportChangeOwner)
                }).ToArray();

                var content = JsonConvert.SerializeObject(identities, new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                    Formatting = Newtonsoft.Json.Formatting.Indented
                });

                return Content(content, "application/json");
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     Saves the application permissions.
        /// </summary>
        /// <param name="permissions">An array of <see cref="IdentityPermissionViewModel" />.</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SaveAppPermissions(IdentityPermissionViewModel[] permissions)
        {
            DataSourceServiceClient client;
            if (TryGetDataSourceServiceClient(out client))
            {
                permissions.ForEach(p =>
                    client.UpdateWebPermissionIdentities(p.Type, p.Identities.Select(i => new Identity(i.Id,
                        null, null, SecurityLevel.User, false, i.Type, null, null, null, null, null, null,
                        null)).ToArray()));
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     Sends an email to each user from this list
        /// </summary>
        /// <param name="userUuids">List of Unique User identifiers</param>
        [HttpPost]
        public ActionResult InviteUsers(Guid[] userUuids)
        {
            SystemServiceClient serviceClient;
            if (TryGetSystemServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.SendInviteEmails(userUuids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     Updates the password of the current user.
        /// </summary>
        /// <param name="password">New password.</param>
        [HttpPost]
        public ActionResult UpdatePassword(string password)
        {
            AccountServiceClient serviceClient;

            if (TryGetAccountServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.UpdateUserPassword(password, null);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        ///     Returns a full or partial view depending on the return type.
        /// </summary>
        /// <param name="returnPartial">Determines whether the return view is a full view or partial view.</param>
        /// <param name="viewName">The name of the view.</param>
        /// <param name="viewModel">The ViewModel associated with the view.</param>
        /// <returns>An <see cref="ActionResult" /></returns>
        private ActionResult GetView(bool returnPartial, string viewName, SettingsViewModelBase viewModel)
        {
            return returnPartial
                ? (ActionResult)PartialView("_" + viewName, viewModel)
                : View(SettingsView, viewModel);
        }
    }
}
