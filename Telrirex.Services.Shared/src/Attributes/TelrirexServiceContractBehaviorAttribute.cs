using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telrirex.Services.Shared.Attributes
{
    /// <summary>
    /// Holds a contract type and the client and dispatch inspector types to pair with it; only the
    /// constructor assigns them.
    /// </summary>
    internal class TelrirexServiceContractBehaviorAttribute : Attribute, IContractBehaviorAttribute, IContractBehavior
    {
        public Type TargetContract { get; private set; }

        public Type ClientMessageInspectorType { get; private set; }

        public Type DispatchMessageInspectorType { get; private set; }

        public TelrirexServiceContractBehaviorAttribute(Type targetContract, Type clientMessageInspectorType,
            Type dispatchMessageInspectorType)
        {
            TargetContract = targetContract;
            ClientMessageInspectorType = clientMessageInspectorType;
            DispatchMessageInspectorType = dispatchMessageInspectorType;
        }

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// A new inspector instance is made for each client runtime and each dispatch runtime.
        /// </summary>
        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
#if NETFRAMEWORK
            // Mono's ClientRuntime has no ClientMessageInspectors; MessageInspectors is the same list on .NET Framework.
            clientRuntime.MessageInspectors.Add((IClientMessageInspector)Activator.CreateInstance(ClientMessageInspectorType));
#else
            clientRuntime.ClientMessageInspectors.Add((IClientMessageInspector)Activator.CreateInstance(ClientMessageInspectorType));
#endif
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            dispatchRuntime.MessageInspectors.Add((IDispatchMessageInspector)Activator.CreateInstance(DispatchMessageInspectorType));
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}
