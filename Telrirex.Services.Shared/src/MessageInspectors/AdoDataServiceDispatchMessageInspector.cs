using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Telrirex.Services.Shared.MessageInspectors
{
    /// <summary>
    /// Service side of the GP and warehouse remote data services: the request headers are read by
    /// the service contexts, and each reply carries the service version for the client to check.
    /// </summary>
    class AdoDataServiceDispatchMessageInspector : DataServiceMessageInspectorBase, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            reply.Headers.Add(GetHeader("version", GetType().Assembly.GetName().Version.ToString()));
        }
    }
}
