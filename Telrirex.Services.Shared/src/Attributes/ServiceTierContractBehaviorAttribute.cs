using System;
using Telrirex.Services.Shared.MessageInspectors;

namespace Telrirex.Services.Shared.Attributes
{
    /// <summary>
    /// Contract behavior of the service tier contracts: pairs the contract with the SOAP inspectors
    /// that send and check the client version, SKU, culture and time zone headers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    internal class ServiceTierContractBehaviorAttribute : TelrirexServiceContractBehaviorAttribute
    {
        public ServiceTierContractBehaviorAttribute(Type targetContract)
            : base(targetContract, typeof(SoapClientMessageInspector), typeof(SoapDispatchMessageInspector))
        {
        }
    }
}
