/*
 * Client-side WCF inspector that connects NavClientDataSourceContext with the service. Before each
 * request, it writes the context's request settings as headers. After each reply, it reads the
 * service's drilldown, tenant and version headers back into the same context. Reply handling runs
 * in a fixed order: optional headers are read with defaults, the version is recorded, then
 * SyncServiceContext stores the rest and unlocks the drilldown getters. Each of the fifteen
 * headers sent here is one that NavServiceDataSourceContext or its base reads.
 */
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Telrirex.Services.Shared.CustomContexts;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.MessageInspectors
{
    internal class NavDataServiceClientMessageInspector : DataServiceMessageInspectorBase, IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // Defaults used when the reply omits these headers: an empty tenant id and false. An
            // empty tenant passed to SyncServiceContext does not replace a stored one unless Reset
            // is set.
            var tenantIdHeader = string.Empty;
            var databaseIsBusinessCentralHeader = false;

            // Presence is tested by name first, so a reply without the header falls back to the
            // default instead of making GetHeader throw.
            if (reply.Headers.Any(h => h.Name == "TenantId"))
            {
                tenantIdHeader = reply.Headers.GetHeader<string>("TenantId", SchemaNamespaces.GeneralHeaders);
            }

            if (reply.Headers.Any(h => h.Name == "DatabaseIsBusinessCentral"))
            {
                databaseIsBusinessCentralHeader = reply.Headers.GetHeader<bool>("DatabaseIsBusinessCentral", SchemaNamespaces.GeneralHeaders);
            }

            //older services may not return the version header,
            //so avoid an error if it isn't contained in the reply
            string serviceVersion = null;
            if (reply.Headers.Any(h => h.Name == "version"))
            {
                serviceVersion = reply.Headers.GetHeader<string>("version", Models.SchemaNamespaces.GeneralHeaders);
            }
            // Recorded before SyncServiceContext, so the version is updated even if a required
            // header below is missing and GetHeader throws.
            NavClientDataSourceContext.Current.UpdateServiceVersion(serviceVersion);

            // The seven drilldown headers are read without a presence check. If a reply lacks any
            // of them, GetHeader throws before SyncServiceContext is reached, and the context
            // keeps its previous values.
            NavClientDataSourceContext.Current.SyncServiceContext(
                reply.Headers.GetHeader<string>("DrilldownServer", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<bool>("DrilldownUsesSsl", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<string>("RoleTailoredClientInstance", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<int>("RoleTailoredClientDrilldownPort", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<string>("WebClientDrilldownInstance", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<int>("WebClientDrilldownPort", SchemaNamespaces.GeneralHeaders),
                reply.Headers.GetHeader<string>("WebClientDrilldownRegionFormat", SchemaNamespaces.GeneralHeaders),
                tenantIdHeader,
                databaseIsBusinessCentralHeader);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Each value is read from NavClientDataSourceContext.Current when the request is sent.
            // The header names must stay in step with the names the service-side contexts read.
            request.Headers.Add(GetHeader("DataSourceName", NavClientDataSourceContext.Current.DataSourceName));
            request.Headers.Add(GetHeader("UserRoleType", NavClientDataSourceContext.Current.UserRoleType));
            request.Headers.Add(GetHeader("NavUserId", NavClientDataSourceContext.Current.NavUserId));
            request.Headers.Add(GetHeader("NavPassword", NavClientDataSourceContext.Current.NavPassword));
            request.Headers.Add(GetHeader("LCID", NavClientDataSourceContext.Current.LCID));
            request.Headers.Add(GetHeader("DropFormat", NavClientDataSourceContext.Current.DropFormat));
            request.Headers.Add(GetHeader("DisplayRecordCount", NavClientDataSourceContext.Current.DisplayRecordCount));
            request.Headers.Add(GetHeader("DisplayEmptyTables", NavClientDataSourceContext.Current.DisplayEmptyTables));
            request.Headers.Add(GetHeader("DrilldownType", NavClientDataSourceContext.Current.DrilldownType));
            request.Headers.Add(GetHeader("Domain", NavClientDataSourceContext.Current.Domain));
            request.Headers.Add(GetHeader("UserId", NavClientDataSourceContext.Current.UserId));
            request.Headers.Add(GetHeader("Password", NavClientDataSourceContext.Current.Password));
            // Uses the shared constant instead of a literal, so this name stays the same as the
            // one the service reads.
            request.Headers.Add(GetHeader(NavClientDataSourceContext.ClientCultureLCIDSoapHeader, NavClientDataSourceContext.Current.ClientCultureLCID));
            request.Headers.Add(GetHeader("DefaultCompany", NavClientDataSourceContext.Current.DefaultCompany));
            request.Headers.Add(GetHeader("CurrentCompany", NavClientDataSourceContext.Current.CurrentCompany));

            // No correlation state is needed, because reply handling writes straight into the
            // context.
            return null;
        }
    }
}
