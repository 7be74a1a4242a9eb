/*
 * Rewrites a Business Central data source's web service path and drill-down instance so that they
 * name the tenant in use after sign-in. UpdateBusinessCentralTenantProperties picks that tenant
 * and passes it, with the stored path, to the nested WebServiceInstance parser. A successful parse
 * rebuilds both values from the parsed version and environment. A failed one falls back to a v1.0
 * path, except for NavisionWebService and BusinessCentralWebServicesOnPrem.
 */
using System;
using Telrirex.Data.Shared.SynapseWithFandSC;
using GartaDex;

namespace Telrirex.Data.Shared.Nav
{
    public class BusinessCentralDataSourceHelper
    {
        private const string ApiV1String = "v1.0";
        private const string ApiV2String = "v2.0";
        internal static void UpdateBusinessCentralTenantProperties(NavWebServiceDataSourceInfo dataSourceInfo, IOffice365AuthenticationProvider authenticationProvider)
        {
            var dataSourceInfoAuthenticationType= dataSourceInfo.AuthenticationType.Value;
            // Only AccessControlService on the cloud type takes the tenant from
            // Dynamics365AuthenticationTenant. Every other case takes it from the sign-in result
            // and also overwrites UserId and Microsoft365UserAccountId from that result, storing
            // an empty string when the account id is missing.
            var isUserAccessControlService = dataSourceInfoAuthenticationType == NavWebServiceAuthenticationType.AccessControlService && dataSourceInfo.Type == DataSourceType.BusinessCentralWebServicesCloud;

            if (!isUserAccessControlService)
            {
                dataSourceInfo.UserId = authenticationProvider.AuthenticationResult.Account?.Username;
                dataSourceInfo.Microsoft365UserAccountId = authenticationProvider.AuthenticationResult.Account?.HomeAccountId?.Identifier ?? string.Empty;
            }
            var tenant = isUserAccessControlService ? dataSourceInfo.Dynamics365AuthenticationTenant.Value : authenticationProvider.AuthenticationResult.TenantId;
            // For example, "/v2.0/old/production" with tenant GUID T becomes "/v2.0/T/production",
            // with drill-down "T/production". A tenant that isn't a GUID, or a path without two or
            // three segments, fails the parse.
            if (WebServiceInstance.TryParse(dataSourceInfo.WebServiceInstance, tenant, out WebServiceInstance instance))
            {
                dataSourceInfo.WebServiceInstance = instance.GetWebServiceInstance();
                dataSourceInfo.WebClientDrilldownInstance = instance.GetWebServiceDrilldownInstance();
            }
            else
            {
                // These two types keep their stored values when parsing fails.
                if (dataSourceInfo.Type != DataSourceType.NavisionWebService && dataSourceInfo.Type != DataSourceType.BusinessCentralWebServicesOnPrem)
                {
                    dataSourceInfo.WebServiceInstance = $"/{ApiV1String}/{tenant}";
                    dataSourceInfo.WebClientDrilldownInstance = tenant;
                }
            }
        }

        private class WebServiceInstance
        {
            public string ApiVersion { get; private set; }
            public string InstanceId { get; private set; }
            public string EnvironmentName { get; private set; }

            private WebServiceInstance(string webserviceInstance, string instanceId)
            {
                if (String.IsNullOrWhiteSpace(webserviceInstance))
                {
                    throw new ArgumentNullException(nameof(webserviceInstance));
                }

                // The tenant segment of the stored path is never read; this GUID-checked id takes
                // its place.
                if (String.IsNullOrWhiteSpace(instanceId) || !Guid.TryParse(instanceId, out _))
                {
                    throw new ArgumentNullException(nameof(instanceId));
                }

                if (webserviceInstance.StartsWith("/"))
                {
                    webserviceInstance = webserviceInstance.Trim('/');
                }

                var parts = webserviceInstance?.Split("/") ?? new string[] { };
                // The version follows the segment count alone: two segments give v1.0 and three
                // give v2.0, whatever the first segment says.
                if (parts.Length == 2) // webserviceInstance: v1.0/{tenantID}
                {
                    ApiVersion = ApiV1String;
                    InstanceId = instanceId;
                }
                else if (parts.Length == 3) // webserviceInstance: v2.0/{tenantID}/{environmentName}
                {
                    ApiVersion = ApiV2String;
                    InstanceId = instanceId;
                    EnvironmentName = parts[2];
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(webserviceInstance));
                }
            }

            /// <summary>
            /// Any exception from the constructor is caught and turned into false, with instance
            /// left null.
            /// </summary>
            public static bool TryParse(string webserviceInstance, string instanceId, out WebServiceInstance instance)
            {
                instance = null;
                try
                {
                    instance = new WebServiceInstance(webserviceInstance, instanceId);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            public string GetWebServiceInstance()
            {
                if (!String.IsNullOrWhiteSpace(EnvironmentName))
                {
                    return $"/{ApiVersion}/{InstanceId}/{EnvironmentName}";
                }

                return $"/{ApiVersion}/{InstanceId}";
            }
            public string GetWebServiceDrilldownInstance()
            {
                if (!String.IsNullOrWhiteSpace(EnvironmentName))
                {
                    return $"{InstanceId}/{EnvironmentName}";
                }

                return $"{InstanceId}";
            }
        }
    }
}
