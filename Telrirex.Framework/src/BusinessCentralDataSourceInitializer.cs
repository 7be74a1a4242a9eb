/*
 * Signs in to Office 365 through an authentication provider and uses the result to create or
 * refresh a Business Central web-service data source, or to store mail account details. Every
 * public method except SignOut calls SignIn first and treats a null AuthenticationResult as a
 * cancelled sign-in by throwing BelroTiaException. CreateDataSource fills in the tenant properties
 * and default company, writes the user and tenant into JetSettings, removes entries under the
 * current or old default names, then adds the new entry as the default and saves and reloads the
 * shared list. The constructor lets callers swap in another company loader.
 */
namespace Telrirex.Framework
{
    using System;
    using System.Linq;

    using Telrirex.Data.Nav;
    using Telrirex.Data.Shared;
    using Telrirex.Data.Shared.Nav;
    using GartaDex;
    using GartaDex.Resources;

    using Microsoft.Identity.Client;

    using TalbeTia = TalbeTia;

    internal class BusinessCentralDataSourceInitializer
    {
        /// <summary>
        /// Name of the created entry; CreateDataSource deletes any existing entry with this name
        /// first, so repeated runs replace it instead of adding a second one.
        /// </summary>
        private const string DefaultDataSourceName = "Business Central";
        /// <summary>
        /// Only used to remove an earlier entry during CreateDataSource.
        /// </summary>
        private const string OldDefaultDataSourceName = "Jet 365 Default Data Source";

        /// <summary>
        /// With no provider, an Office365 provider is built with authentication type Office365,
        /// null for all other settings, false and Caller.Server; with no loader, LoadDefaultCompany
        /// is used.
        /// </summary>
        public BusinessCentralDataSourceInitializer(IOffice365AuthenticationProvider authenticationProvider = null,
                                                    Action<NavWebServiceDataSourceInfo> loadCompany = null)
        {
            this.AuthenticationProvider = authenticationProvider
                                       ?? new Office365AuthenticationProvider(() => NavWebServiceAuthenticationType.Office365,
                                                                              () => null,
                                                                              () => null,
                                                                              () => null,
                                                                              () => null,
                                                                              () => null,
                                                                              () => null,
                                                                              false,
                                                                              Caller.Server);
            this.LoadCompany = loadCompany ?? this.LoadDefaultCompany;
        }

        private IOffice365AuthenticationProvider AuthenticationProvider { get; }

        private Action<NavWebServiceDataSourceInfo> LoadCompany { get; }

        public void CreateDataSource()
        {
            this.AuthenticationProvider.SignIn();

            if (this.AuthenticationProvider.AuthenticationResult == null)
            {
                JetLogger.Instance.Log(() => "User cancelled the O365 sign-in.");

                if (ProductManager.Instance.IsTelrirexFinancials)
                {
                    throw new BelroTiaException(string.Format(StringResources.MustSignIntoOffice365MessageV2,
                                                                        "BelroTia Financials"));
                }

                throw new BelroTiaException(StringResources.Office365LoginCancelledMessage);
            }

            var businessCentralInfo = new NavWebServiceDataSourceInfo(DefaultDataSourceName);
            this.ApplyBusinessCentralTenantProperties(businessCentralInfo);
            // Uses the default save=true, so UseCentralizedSettings is turned off and JetSettings
            // is saved here.
            this.UpdateJetSettings();

            //"Clean up data source...
            this.DeleteExistingJetFinancialsDataSource();

            // The old entries are removed before Add so the new entry does not collide with one of
            // the same name; Save persists the list and Reload refreshes it.
            JetDataSourceSettings.DataSources.Add(businessCentralInfo);
            JetDataSourceSettings.DataSources.SetDefault(businessCentralInfo.Name);
            JetDataSourceSettings.DataSources.Save();
            JetDataSourceSettings.DataSources.Reload();
        }

        /// <summary>
        /// Refreshes the given entry in place, but does not add, save or reload the data source
        /// list; JetSettings gets the new user and tenant in memory only, because save is false.
        /// </summary>
        public void UpdateDataSource(NavWebServiceDataSourceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            this.AuthenticationProvider.SignIn();

            if (this.AuthenticationProvider.AuthenticationResult == null)
            {
                JetLogger.Instance.Log(() => "User cancelled the O365 sign-in.");

                if (ProductManager.Instance.IsTelrirexFinancials)
                {
                    throw new BelroTiaException(string.Format(StringResources.MustSignIntoOffice365MessageV2,
                                                                        "BelroTia Financials"));
                }

                throw new BelroTiaException(StringResources.Office365LoginCancelledMessage);
            }

            this.ApplyBusinessCentralTenantProperties(info);
            this.UpdateJetSettings(false);
        }

        /// <summary>
        /// Requests the "mail.send.shared" scope and stores the account identifier, or an empty
        /// string when the account or its id is missing.
        /// </summary>
        public void UpdateEmailSource()
        {
            this.AuthenticationProvider.SignIn(new[] { "mail.send.shared" });

            if (this.AuthenticationProvider.AuthenticationResult == null)
            {
                JetLogger.Instance.Log(() => "User cancelled the O365 sign-in.");

                if (ProductManager.Instance.IsTelrirexFinancials)
                {
                    throw new BelroTiaException(string.Format(StringResources.MustSignIntoOffice365MessageV2,
                                                                        "BelroTia Financials"));
                }

                throw new BelroTiaException(StringResources.Office365LoginCancelledMessage);
            }

            var jetSettings = TalbeTia.JetSettings.Instance;

            jetSettings.M365AccountID = this.AuthenticationProvider.AuthenticationResult.Account?.HomeAccountId?.Identifier ?? string.Empty;
            // An existing sender email is kept; only an empty one is replaced by the signed-in
            // username, which may itself be null.
            jetSettings.M365SenderEmail = string.IsNullOrEmpty(jetSettings.M365SenderEmail) ? this.AuthenticationProvider.AuthenticationResult.Account?.Username : jetSettings.M365SenderEmail;

            jetSettings.Save(false);
        }

        /// <summary>
        /// Unlike the other sign-in paths, a cancellation always throws the plain cancelled
        /// message, whatever the product.
        /// </summary>
        public AuthenticationResult RetrieveEmailAccessToken()
        {
            this.AuthenticationProvider.SignIn(new[] { "mail.send.shared" });

            if (this.AuthenticationProvider.AuthenticationResult == null)
            {
                JetLogger.Instance.Log(() => "User cancelled the O365 sign-in.");

                throw new BelroTiaException(StringResources.Office365LoginCancelledMessage);
            }

            return this.AuthenticationProvider.AuthenticationResult.Result;
        }

        public void SignOut(string microsoft365UserAccountId)
        {
            this.AuthenticationProvider.SignOut(microsoft365UserAccountId, false);
        }

        /// <summary>
        /// Tenant properties must be set before LoadCompany, because the default loader opens a
        /// data source built from this same info.
        /// </summary>
        private void ApplyBusinessCentralTenantProperties(NavWebServiceDataSourceInfo businessCentralInfo)
        {
            JetLogger.Instance.Log(() => "Updating the data source info from login result.");

            BusinessCentralDataSourceHelper.UpdateBusinessCentralTenantProperties(businessCentralInfo, this.AuthenticationProvider);

            //"Figure out the company...
            this.LoadCompany(businessCentralInfo);
        }

        /// <summary>
        /// Reads Account.Username and TenantId from the current result, so it may only run after
        /// the null check in the caller.
        /// </summary>
        private void UpdateJetSettings(bool save = true)
        {
            TalbeTia.JetSettings.Instance.Reload();
            TalbeTia.JetSettings.Instance.Office365EmailAddress = this.AuthenticationProvider.AuthenticationResult.Account.Username;
            TalbeTia.JetSettings.Instance.Office365TenantId = this.AuthenticationProvider.AuthenticationResult.TenantId;

            if (save)
            {
                TalbeTia.JetSettings.Instance.UseCentralizedSettings = false;
                TalbeTia.JetSettings.Instance.Save(false);
            }

            JetLogger.Instance.Log(() => "UserInfo: " + TalbeTia.JetSettings.Instance.Office365EmailAddress + " -- " + TalbeTia.JetSettings.Instance.Office365TenantId);
        }

        private void DeleteExistingJetFinancialsDataSource()
        {
            JetLogger.Instance.Log(() => "Deleting previous Jet Financials data sources.");
            // Reloads before the name checks so deletions are judged against the stored list.
            JetDataSourceSettings.DataSources.Reload();

            this.DeleteDataSource(OldDefaultDataSourceName);
            this.DeleteDataSource(DefaultDataSourceName);
        }

        /// <summary>
        /// Takes the first company returned, or null when there is none; the temporary data source
        /// is disposed by the using block, and errors from Open reach the caller.
        /// </summary>
        private void LoadDefaultCompany(NavWebServiceDataSourceInfo dataSourceInfo)
        {
            JetLogger.Instance.Log(() => "Attempting to retrieve the data source companies.");

            using (var tempDs = new NavWebServiceDataSource(dataSourceInfo))
            {
                tempDs.Open();
                dataSourceInfo.DefaultCompany = tempDs.GetCompanies().FirstOrDefault();
            }
        }

        private void DeleteDataSource(string name)
        {
            if (JetDataSourceSettings.DataSources.GetNames(true).Contains(name))
            {
                JetLogger.Instance.Log(() => "Cleaning up data source: " + name);

                // Need to ensure that we don't delete the last remaining data source
                if (JetDataSourceSettings.DataSources.Count == 1)
                {
                    // Example: if "Business Central" is the only entry, a NoDataSourceInfo is
                    // added first, so one entry remains after the delete.
                    JetDataSourceSettings.DataSources.Add(new NoDataSourceInfo());
                }
                JetDataSourceSettings.DataSources.Delete(name);
            }
        }
    }
}
