/*
 * On the service side, leaves incoming requests untouched. Before each reply is sent, it copies
 * drilldown settings from the TelrirexNavRemoteDataServiceSettings configuration section, tenant
 * details from NavServiceDataSourceContext.Current and this assembly's version into reply headers
 * built by the base-class helper. AfterReceiveRequest returns null, so BeforeSendReply gets no
 * correlation state and reads everything it needs at reply time.
 */
using Telrirex.Services.Shared.CustomContexts;
using System.Collections.Specialized;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Telrirex.Services.Shared.MessageInspectors
{
    class NavDataServiceDispatchMessageInspector : DataServiceMessageInspectorBase, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Drops the cached section so it is re-read from the configuration file on every
            // reply, and edits to these settings reach the next reply without a restart.
            ConfigurationManager.RefreshSection("TelrirexNavRemoteDataServiceSettings");
            var telrirexNavigationRemoteDataServiceSection = ConfigurationManager.GetSection("TelrirexNavRemoteDataServiceSettings") as NameValueCollection;

            reply.Headers.Add(GetHeader("DrilldownServer", telrirexNavigationRemoteDataServiceSection["DrilldownServer"]));
            // The SSL flag and the two ports are parsed into bool and int headers. A missing key
            // or a value that does not parse makes the parse throw, and the remaining headers are
            // not added.
            reply.Headers.Add(GetHeader("DrilldownUsesSsl", bool.Parse(telrirexNavigationRemoteDataServiceSection["DrilldownUsesSsl"])));
            reply.Headers.Add(GetHeader("RoleTailoredClientInstance", telrirexNavigationRemoteDataServiceSection["RoleTailoredClientInstance"]));
            reply.Headers.Add(GetHeader("RoleTailoredClientDrilldownPort", int.Parse(telrirexNavigationRemoteDataServiceSection["RoleTailoredClientDrilldownPort"])));
            reply.Headers.Add(GetHeader("WebClientDrilldownInstance", telrirexNavigationRemoteDataServiceSection["WebClientDrilldownInstance"]));
            reply.Headers.Add(GetHeader("WebClientDrilldownPort", int.Parse(telrirexNavigationRemoteDataServiceSection["WebClientDrilldownPort"])));
            reply.Headers.Add(GetHeader("WebClientDrilldownRegionFormat", telrirexNavigationRemoteDataServiceSection["WebClientDrilldownRegionFormat"]));
            reply.Headers.Add(GetHeader("TenantId", NavServiceDataSourceContext.Current.TenantId));
            reply.Headers.Add(GetHeader("DatabaseIsBusinessCentral", NavServiceDataSourceContext.Current.DatabaseIsBusinessCentral));
            // Reports the version of the assembly holding this class, under the same "version"
            // name that WarehouseDataServiceClientMessageInspector looks for in replies.
            reply.Headers.Add(GetHeader("version", GetType().Assembly.GetName().Version.ToString()));
        }
    }
}
