/*
 * Client-side WCF inspector that adds GpClientDataSourceContext.Current's settings to each
 * outgoing request as headers. On each reply, it passes the service's version header back to that
 * context. BeforeSendRequest returns null, so AfterReceiveReply gets no correlation state and
 * works only from the reply and the context.
 */
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Telrirex.Services.Shared.CustomContexts;

namespace Telrirex.Services.Shared.MessageInspectors
{
    internal class GpDataServiceClientMessageInspector : DataServiceMessageInspectorBase, IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // Stays null when the reply has no version header, and UpdateServiceVersion is still
            // called with that null.
            string serviceVersion = null;

            // older services may not return the version header,
            // so avoid an error if it isn't contained in the reply
            if (reply.Headers.Any(h => h.Name == "version"))
            {
                serviceVersion = reply.Headers.GetHeader<string>("version", Models.SchemaNamespaces.GeneralHeaders);
            }

            GpClientDataSourceContext.Current.UpdateServiceVersion(serviceVersion);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Ten headers are added to every request. Each value is read from
            // GpClientDataSourceContext.Current at send time, so changes made before a call take
            // effect on that call.
            request.Headers.Add(GetHeader("DataSourceName", GpClientDataSourceContext.Current.DataSourceName));
            request.Headers.Add(GetHeader("DisplayRecordCount", GpClientDataSourceContext.Current.DisplayRecordCount));
            request.Headers.Add(GetHeader("DisplayEmptyTables", GpClientDataSourceContext.Current.DisplayEmptyTables));
            request.Headers.Add(GetHeader("FriendlyGroupName", GpClientDataSourceContext.Current.FriendlyGroupName));
            request.Headers.Add(GetHeader("FriendlyNames", GpClientDataSourceContext.Current.FriendlyNames));
            request.Headers.Add(GetHeader("FriendlyNameDisplayFormat", GpClientDataSourceContext.Current.FriendlyNameDisplayFormat));
            request.Headers.Add(GetHeader("UserId", GpClientDataSourceContext.Current.UserId));
            request.Headers.Add(GetHeader("Password", GpClientDataSourceContext.Current.Password));
            request.Headers.Add(GetHeader("Domain", GpClientDataSourceContext.Current.Domain));
            request.Headers.Add(GetHeader("CurrentCompany", GpClientDataSourceContext.Current.CurrentCompany));

            // No correlation state is passed to AfterReceiveReply.
            return null;
        }
    }
}
