/*
 * Applied as an attribute on a service class, it adds itself as the error handler of each channel
 * dispatcher when the host applies dispatch behaviors. WCF then hands each unhandled exception to
 * ProvideFault, which shapes the reply, and to HandleError, which logs it. Faults the service
 * threw itself pass through both untouched.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using GartaDex;
using Telrirex.Services.Shared;

namespace Telrirex.Services
{
    /// <summary>
    /// Service behavior of the SOAP services: an exception that is not already a fault is logged and
    /// reaches the client as a <see cref="JetUnexpectedFault"/> carrying its message and details.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class ServiceErrorHandlerAttribute : Attribute, IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Dispatchers that are not a ChannelDispatcher have no ErrorHandlers collection and
            // are skipped.
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
            {
                (dispatcher as ChannelDispatcher)?.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            // Declared faults are answers, not failures.
            if (!(error is FaultException))
            {
                ServiceLogger.LogException(error, "ServiceErrorHandler", "HandleError");
            }

            // Returning false lets WCF abort the session and instance context as it otherwise
            // would.
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
            {
                // Leaving fault unchanged keeps the fault the service declared as the reply.
                return;
            }

            // The exception's message is also the fault reason, so clients that read only the
            // reason still see it.
            var unexpected = new FaultException<JetUnexpectedFault>(new JetUnexpectedFault(error.Message, error.Serialize()), error.Message);
            // The reply uses the dispatcher's message version and the fault's own action, so it
            // matches the binding.
            fault = Message.CreateMessage(version, unexpected.CreateMessageFault(), unexpected.Action);
        }
    }
}
