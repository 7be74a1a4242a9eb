/*
 * Checks that a data source using Office 365 or Dynamics 365 authentication can sign in, for the
 * NAV web service, both Business Central web service types and SynapseWithFandSC.
 * ValidateAuthentication reads the authentication type from the matching info class. It builds an
 * Office365AuthenticationProvider whose delegates read the info's properties, then signs in on a
 * thread-pool task while the caller waits for the result. After a sign-in that returns a result,
 * it writes the account name and id back onto the info. For types other than SynapseWithFandSC, it
 * then passes the info to UpdateBusinessCentralTenantProperties to rewrite the tenant path.
 */
using System;
using Telrirex.Data.Shared.SynapseWithFandSC;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Data.Shared.Nav
{
    public static class Office365AuthenticationHelper
    {
        /// <summary>
        /// Returns true when no sign-in is needed or it succeeded; throws BelroTiaException
        /// when sign-in yields no result, so callers never see false from this method.
        /// </summary>
        internal static bool ValidateAuthentication(DataSourceInfo dataSourceInfo)
        {
            var authenticationValid = true;

            // Any other data source type needs no sign-in and returns true.
            if (dataSourceInfo.Type == DataSourceType.NavisionWebService || dataSourceInfo.Type == DataSourceType.BusinessCentralWebServicesOnPrem || dataSourceInfo.Type == DataSourceType.BusinessCentralWebServicesCloud || dataSourceInfo.Type == DataSourceType.SynapseWithFandSC)
            {
                Office365AuthenticationProvider provider = null;
                NavWebServiceAuthenticationType authenticationType;
                string navWebServiceAccountId;
                // The cast follows Type: SynapseWithFandSC must come with a
                // SynapseWithFandSCDataSourceInfo and the other three types with a
                // NavWebServiceDataSourceInfo, or the cast throws InvalidCastException.
                if (dataSourceInfo.Type == DataSourceType.SynapseWithFandSC)
                {
                    var synapseWithFandSCInfo = (SynapseWithFandSCDataSourceInfo)dataSourceInfo;
                    authenticationType = synapseWithFandSCInfo.AuthenticationType;
                    navWebServiceAccountId = synapseWithFandSCInfo.Microsoft365UserAccountId;
                }
                else
                {
                    var navWebServiceInfo = (NavWebServiceDataSourceInfo)dataSourceInfo;
                    authenticationType = navWebServiceInfo.AuthenticationType;
                    navWebServiceAccountId = navWebServiceInfo.Microsoft365UserAccountId;
                }
                // AccessControlService returns here for every type but
                // BusinessCentralWebServicesCloud. That type returns true at the next check,
                // because only Dynamics365 and Office365 go on to sign in.
                if (authenticationType == NavWebServiceAuthenticationType.AccessControlService && dataSourceInfo.Type != DataSourceType.BusinessCentralWebServicesCloud)
                {
                    return true;
                }

                if (authenticationType != NavWebServiceAuthenticationType.Dynamics365 && authenticationType != NavWebServiceAuthenticationType.Office365)
                {
                    return true;
                }

                if (dataSourceInfo.Type == DataSourceType.SynapseWithFandSC)
                {
                    // The delegates read the info only when the provider calls them, so they see
                    // its current values. navWebServiceAccountId, however, is the value copied
                    // before sign-in.
                    provider = new Office365AuthenticationProvider(
                        () => authenticationType, 
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).UserId, 
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Password,
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Office365AzureActiveDirectoryTenantId,
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Office365ServerApplicationIdUri,
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Dynamics365FandSCClientID,
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Dynamics365AuthenticationTenant,
                        () => ((SynapseWithFandSCDataSourceInfo)dataSourceInfo).Dynamics365FandSCUrl,
                        () => DataSourceType.SynapseWithFandSC,
                        false,
                        () => navWebServiceAccountId);
                }
                else if (authenticationType == NavWebServiceAuthenticationType.Dynamics365 || authenticationType == NavWebServiceAuthenticationType.Office365)
                {
                    provider = new Office365AuthenticationProvider(
                     () => authenticationType,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).UserId,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Password,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Office365AzureActiveDirectoryTenantId,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Office365ServerApplicationIdUri,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Office365ClientApplicationId,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Dynamics365AuthenticationTenant,
                     false, Caller.None,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Microsoft365AzureActiveDirectorySecret,
                     () => navWebServiceAccountId,
                     () => string.Empty,
                     false);
                }
                else
                {
                    provider = new Office365AuthenticationProvider(
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).UserId,
                     () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Password, () => ((NavWebServiceDataSourceInfo)dataSourceInfo).Dynamics365AuthenticationTenant);
                }

                // SignIn runs on a thread-pool thread, and signInTask.Result blocks this thread
                // until it finishes. An exception inside the task reaches the caller wrapped in an
                // AggregateException.
                var signInTask = System.Threading.Tasks.Task.Run(() =>
                {
                    provider.SignIn();

                    if (provider.AuthenticationResult != null)
                    {
                        // For SynapseWithFandSC the account id and name are always copied. For the
                        // web service types, only Dynamics365 copies them here; Office365 gets
                        // them inside UpdateBusinessCentralTenantProperties, which reads the same
                        // result.
                        if (dataSourceInfo.Type == DataSourceType.SynapseWithFandSC)
                        {
                            var synapseWithFandSCInfo = (SynapseWithFandSCDataSourceInfo)dataSourceInfo;
                            synapseWithFandSCInfo.Microsoft365UserAccountId = provider.AuthenticationResult.Account.HomeAccountId.Identifier;
                            synapseWithFandSCInfo.UserId = provider.AuthenticationResult.Account.Username;
                        }
                        else
                        {
                            var navWebServiceInfo = dataSourceInfo as NavWebServiceDataSourceInfo;

                            if (navWebServiceInfo != null && navWebServiceInfo.AuthenticationType == NavWebServiceAuthenticationType.Dynamics365)
                            {
                                navWebServiceInfo.Microsoft365UserAccountId = provider.AuthenticationResult.Account.HomeAccountId.Identifier;
                                navWebServiceInfo.UserId = provider.AuthenticationResult.Account.Username;
                            }
                        }
                    }
                    else
                    {
                        // The lambda captures authenticationValid, so this assignment changes the
                        // very variable the method returns at its end.
                        authenticationValid = false;
                    }

                    // The tenant path is rewritten only after a sign-in that produced a result.
                    // The cast matches the earlier branch, which already required a
                    // NavWebServiceDataSourceInfo for these types.
                    if (authenticationValid && dataSourceInfo.Type != DataSourceType.SynapseWithFandSC)
                    {
                        BusinessCentralDataSourceHelper.UpdateBusinessCentralTenantProperties((NavWebServiceDataSourceInfo)dataSourceInfo, provider);
                    }

                    return authenticationValid;
                });

                var signedIn = signInTask.Result;
                if (!signedIn)
                {
                    throw new BelroTiaException(StringResources.Office365LoginCancelledMessage);
                }
            }

            return authenticationValid;
        }
    }
}
