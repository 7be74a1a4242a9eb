/*
 * Lets a client check that a Business Central data source opens, exchange a Microsoft 365 sign-in
 * code, and store or read the licence's connector codes. The first two start from
 * GetDataSourceInfo, which authorizes the caller and returns decrypted, typed data source info.
 * Microsoft 365 errors are turned into typed SOAP faults. The connector pair shares one static
 * list, which SynchronizeConnectors replaces and RetrieveConnectors reads for every instance of
 * the service.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BelviDor.Database.Entities;
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Faults;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services
{
    /// <summary>
    /// Business Central sign-in and the licence connectors of the data source service.
    /// </summary>
    partial class DataSourceService
    {
        private const string DataSourceFormatString = "Data Source ID: {0}";
        private const string UserFormatString = "User ID: {0}";

        /// <summary>
        /// Connector codes of the licence last synchronized by a client; kept while the service runs.
        /// </summary>
        private static List<string> mySynchronizedConnectors = new List<string>();

        /// <summary>
        /// Tries to open the data source with the given credentials and returns normally on
        /// success. The credentials only change the info object built for this call; nothing here
        /// writes them back to the settings.
        /// </summary>
        public void AuthenticateBcDataSource(long dataSourceId, UserCredentials userCredentials)
        {
            using (new TraceActivity("AuthenticateBcDataSource", ClassName, "AuthenticateBcDataSource", "Data Source ID: {0}", dataSourceId))
            {
                DataSourceInfo info = GetDataSourceInfo(dataSourceId);
                // Only Business Central web service sources take credentials; for any other type,
                // or for null credentials, the stored ones are used.
                if (info is NavWebServiceDataSourceInfo navInfo && userCredentials != null)
                {
                    navInfo.UserId = userCredentials.Username;
                    navInfo.Password = userCredentials.Password;
                }

                // Example: an empty user id with any authentication type other than Office365
                // throws BcCredentialsNotFoundFault before any connection is made, while Office365
                // passes with no user id.
                if (info is NavWebServiceDataSourceInfo checkedInfo && string.IsNullOrEmpty(checkedInfo.UserId) && checkedInfo.AuthenticationType.Value != NavWebServiceAuthenticationType.Office365)
                {
                    throw new FaultException<BcCredentialsNotFoundFault>(new BcCredentialsNotFoundFault());
                }

                try
                {
                    // Opening the source and disposing it at once is the whole test; any exception
                    // from Open leaves the method.
                    using (IJetDataSource dataSource = JetDataSourceFactory.CreateDataSource(info, false))
                    {
                        dataSource.Open();
                    }
                }
                catch (BelroTiaException ex) when (ex is NavWebServiceOffice365AuthorizationNotAuthorizedException || ex is NavWebServiceOffice365AuthCodeToAccessTokenException)
                {
                    // Both Microsoft 365 authorization errors become the same fault; every other
                    // exception passes through unchanged.
                    throw new FaultException<MsalAuthenticationFailedFault>(new MsalAuthenticationFailedFault());
                }
            }
        }

        /// <summary>
        /// Exchanges the code from a Microsoft 365 sign-in for the data source's token; the token
        /// lands in the service's token cache. Only the user the data source is read for, or an
        /// administrator, may do this.
        /// </summary>
        public bool ProcessAuthorizationCode(long dataSourceId, long userId, string authCode, bool isCallerJetHub = false)
        {
            using (new TraceActivity("ProcessAuthorizationCode", ClassName, "ProcessAuthorizationCode", "Data Source ID: {0}", dataSourceId))
            {
                // Passing userId makes GetDataSourceInfo require an administrator when that id is
                // not the caller's. A source that is not a Business Central web service one gives
                // the same fault as missing credentials.
                NavWebServiceDataSourceInfo info = GetDataSourceInfo(dataSourceId, userId) as NavWebServiceDataSourceInfo
                    ?? throw new FaultException<BcCredentialsNotFoundFault>(new BcCredentialsNotFoundFault());

                // Each setting is handed over as a lambda, so the provider reads the info's
                // current value whenever it needs it rather than a copy taken here.
                var provider = new Office365AuthenticationProvider(
                    () => info.AuthenticationType,
                    () => info.UserId,
                    () => info.Password,
                    () => info.Office365AzureActiveDirectoryTenantId,
                    () => info.Office365ServerApplicationIdUri,
                    () => info.Office365ClientApplicationId,
                    () => info.Dynamics365AuthenticationTenant,
                    false, Caller.Bi,
                    () => info.Microsoft365AzureActiveDirectorySecret,
                    () => info.Microsoft365UserAccountId);
                try
                {
                    // Returns true when the exchange yields a token and false when it yields null.
                    return provider.GetMicrosoft365AccessToken(authCode) != null;
                }
                catch (NavWebServiceOffice365AuthCodeToAccessTokenException)
                {
                    throw new FaultException<Office365AuthCodeToAccessTokenFault>(new Office365AuthCodeToAccessTokenFault());
                }
            }
        }

        public void SynchronizeConnectors(List<string> connectors)
        {
            using (new TraceActivity("SynchronizeConnectors", ClassName, "SynchronizeConnectors"))
            {
                // The AuthorizationManager is created and dropped; its construction is the only
                // check here, and if it throws, the stored list is left as it was.
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    new AuthorizationManager(GetClaimsPrincipal(), entities);
                }

                // A copy is stored so later changes to the caller's list do not leak in, and null
                // clears the list. The reference is swapped whole, so a reader sees either the old
                // list or the new one.
                mySynchronizedConnectors = new List<string>(connectors ?? new List<string>());
            }
        }

        /// <summary>
        /// The synchronized connector codes sorted into their families.
        /// </summary>
        public PlatformConnectorHelper RetrieveConnectors()
        {
            using (new TraceActivity("RetrieveConnectors", ClassName, "RetrieveConnectors"))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    new AuthorizationManager(GetClaimsPrincipal(), entities);
                }

                var connectors = new PlatformConnectorHelper();
                // Sorts whatever the last SynchronizeConnectors stored; before any such call this
                // is the empty list the field starts with.
                connectors.MapSKUs(mySynchronizedConnectors);
                return connectors;
            }
        }

        /// <summary>
        /// The decrypted settings of a data source the caller may read; with a user id other than
        /// the caller's own, the caller must be an administrator.
        /// </summary>
        private DataSourceInfo GetDataSourceInfo(long dataSourceId, long? userId = null)
        {
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                // Admin rights are needed only when another user's view is asked for; a null id,
                // or the caller's own id, skips the check.
                if (userId.HasValue && userId.Value != authorizationManager.CurrentUser.Id)
                {
                    authorizationManager.AuthorizeAdmin();
                }

                DataSourceSettings settings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal, dataSourceId, GetClientMachineName());
                return DataSourceInfo.Create(settings.Decrypt());
            }
        }
    }
}
