/*
 * On the client side, copies the current data source's settings from
 * WarehouseClientDataSourceContext.Current into request headers before each call. After each
 * reply, it passes the service's "version" header back to that same context. The context's values
 * must be set before a request is sent. BeforeSendRequest returns null, so AfterReceiveReply gets
 * no correlation state.
 */
using Telrirex.Services.Shared.CustomContexts;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Telrirex.Services.Shared.MessageInspectors
{
    class WarehouseDataServiceClientMessageInspector : DataServiceMessageInspectorBase, IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            string serviceVersion = null;
            // The name-only check guards the lookup, because GetHeader throws when no header
            // matches both name and namespace. A reply without the header leaves serviceVersion
            // null.
            if (reply.Headers.Any(h => h.Name == "version"))
            {
                serviceVersion = reply.Headers.GetHeader<string>("version", SoapContext.SoapNamespace);
            }

            // Called on every reply, with null when the service sent no version.
            WarehouseClientDataSourceContext.Current.UpdateServiceVersion(serviceVersion);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Each value is sent in SoapContext.SoapNamespace under the header name given, typed
            // as the context property is.
            request.Headers.Add(GetHeader("DataSourceName",
                WarehouseClientDataSourceContext.Current.DataSourceName));
            request.Headers.Add(GetHeader("DisplayRecordCount",
                WarehouseClientDataSourceContext.Current.DisplayRecordCount));
            request.Headers.Add(GetHeader("DisplayEmptyTables",
                WarehouseClientDataSourceContext.Current.DisplayEmptyTables));
            request.Headers.Add(GetHeader("FriendlyGroupName",
                WarehouseClientDataSourceContext.Current.FriendlyGroupName));
            request.Headers.Add(GetHeader("FriendlyNames",
                WarehouseClientDataSourceContext.Current.FriendlyNames));
            request.Headers.Add(GetHeader("FriendlyNameDisplayFormat",
                WarehouseClientDataSourceContext.Current.FriendlyNameDisplayFormat));
            request.Headers.Add(GetHeader("UserId",
                WarehouseClientDataSourceContext.Current.UserId));
            request.Headers.Add(GetHeader("Password",
                WarehouseClientDataSourceContext.Current.Password));
            request.Headers.Add(GetHeader("Domain",
                WarehouseClientDataSourceContext.Current.Domain));
            request.Headers.Add(GetHeader("ShowBinaryFieldsInDrilldown",
                WarehouseClientDataSourceContext.Current.ShowBinaryFieldsInDrilldown));
            return null;
        }
    }
}
