using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Shared;

namespace Telrirex.Services.WebBehaviors
{
    /// <summary>
    /// Behavior of the REST services: every web endpoint replies JSON, service instances come from
    /// TServiceProvider, and an AccountsException reaches the client as "400 Bad Request" with an
    /// <see cref="Error"/> body made of its code, message and parameters.
    /// </summary>
    internal class JetWebServiceBehavior<TServiceProvider> : IServiceBehavior, IErrorHandler
        where TServiceProvider : IInstanceProvider
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Runs before the dispatchers are built, so the endpoints get their web behavior in time.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints.Where(e => e.Binding is WebHttpBinding && e.Behaviors.Find<WebHttpBehavior>() == null))
            {
                endpoint.Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json, DefaultBodyStyle = WebMessageBodyStyle.Bare });
            }
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            IInstanceProvider instanceProvider = Activator.CreateInstance<TServiceProvider>();
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
            {
                // Added last, so this reply replaces the one of the web behavior's own handler.
                channelDispatcher.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.InstanceProvider = instanceProvider;
                }
            }
        }

        public bool HandleError(Exception error)
        {
            return error is AccountsException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is AccountsException accountsError))
            {
                return;
            }

            var body = new Error { Code = accountsError.Code, DefaultMessage = accountsError.Message, Parameters = accountsError.Parameters };
            fault = Message.CreateMessage(version, string.Empty, body, new DataContractJsonSerializer(typeof(Error)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var response = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest };
            response.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }
    }
}
