/*
 * Signs the user into Office 365 and copies the signed-in account into a Synapse with Finance and
 * Supply Chain data source info and into JetSettings. UpdateDataSource performs the sign-in and
 * fails if no result comes back. UpdateToken only copies the provider's current result and does
 * not sign in again. Both share UpdateTenantProperties, which sets the user name and home account
 * identifier.
 */
using System;
using System.Linq;

using TalbeTia;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.SynapseWithFandSC;
using GartaDex;
using Telrirex.Data.Shared.Nav;
using Microsoft.Identity.Client;

namespace Telrirex.Framework
{
    /// <summary>
    /// Encapsulate the creation of the data source info needed to communicate to Synapse with Finance and Supply Chain.
    /// </summary>
    internal class FandSCDatasourceInitializer
    {
        private IOffice365AuthenticationProvider AuthenticationProvider { get; }

        public FandSCDatasourceInitializer(IOffice365AuthenticationProvider authenticationProvider = null)
        {
            // The default provider uses web service access key authentication, returns null from
            // every other delegate, passes false and identifies the caller as Excel.
            AuthenticationProvider = authenticationProvider ?? new Office365AuthenticationProvider(() => NavWebServiceAuthenticationType.WebServiceAccessKey, () => null, () => null, () => null, () => null,
                () => null, () => null, false, Caller.Excel);
        }

        public void UpdateDataSource(SynapseWithFandSCDataSourceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            AuthenticationProvider.SignIn(null);
            // A null result after SignIn is treated as a cancelled sign-in; the exception message
            // depends on whether the product is Telrirex Financials.
            if (AuthenticationProvider.AuthenticationResult == null)
            {
                JetLogger.Instance.Log(() => "User cancelled the O365 sign-in.");
                if (ProductManager.Instance.IsTelrirexFinancials)
                {
                    throw new BelroTiaException(string.Format(GartaDex.Resources.StringResources.MustSignIntoOffice365MessageV2, "BelroTia Financials"));
                }
                throw new BelroTiaException(GartaDex.Resources.StringResources.Office365LoginCancelledMessage);
            }

            ApplyTenantProperties(info);
            // Passing false updates the settings in memory only; nothing is saved and
            // UseCentralizedSettings is left unchanged.
            UpdateJetSettings(false);
        }

        public void UpdateToken(SynapseWithFandSCDataSourceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Without a prior successful sign-in, the result is null, and the null-conditional
            // chains set both fields to null rather than throwing.
            UpdateTenantProperties(info, AuthenticationProvider);
        }

        private void ApplyTenantProperties(SynapseWithFandSCDataSourceInfo synapseWithFandSCInfo)
        {
            JetLogger.Instance.Log(() => "Updating the data source info from login result.");
            UpdateTenantProperties(synapseWithFandSCInfo, AuthenticationProvider);
        }

        internal static void UpdateTenantProperties(SynapseWithFandSCDataSourceInfo dataSourceInfo, IOffice365AuthenticationProvider authenticationProvider)
        {
            dataSourceInfo.UserId = authenticationProvider.AuthenticationResult?.Account?.Username;
            dataSourceInfo.Microsoft365UserAccountId = authenticationProvider.AuthenticationResult?.Account?.HomeAccountId?.Identifier;
        }

        private void UpdateJetSettings(bool save = true)
        {
            JetSettings.Instance.Reload();
            // Unlike UpdateTenantProperties, these lines dereference the result without null
            // checks, so a successful sign-in is a precondition; UpdateDataSource ensures it.
            JetSettings.Instance.Office365EmailAddress = AuthenticationProvider.AuthenticationResult.Account.Username;
            JetSettings.Instance.Office365TenantId = AuthenticationProvider.AuthenticationResult.TenantId;
            if (save)
            {
                JetSettings.Instance.UseCentralizedSettings = false;
                JetSettings.Instance.Save(false);
            }
            JetLogger.Instance.Log(() => "UserInfo: " + JetSettings.Instance.Office365EmailAddress + " -- " + JetSettings.Instance.Office365TenantId);
        }
    }
}
