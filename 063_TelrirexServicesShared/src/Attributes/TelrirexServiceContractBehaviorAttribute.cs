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
    internal class TelrirexServiceContractBehaviorAttribute : Attribute, IContractBehaviorAttribute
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
    }
}
