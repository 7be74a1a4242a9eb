/*
 * Wraps a value of any type in an untyped SOAP message header with the given name under
 * SoapContext.SoapNamespace, for the inspectors that derive from this class.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telrirex.Services.Shared.CustomContexts;

namespace Telrirex.Services.Shared.MessageInspectors
{
    abstract class DataServiceMessageInspectorBase
    {
        protected MessageHeader GetHeader<T>(string key,
            T value)
        {
            var hdr = new MessageHeader<T>(value);
            return hdr.GetUntypedHeader(key,
                SoapContext.SoapNamespace);
        }
    }
}
