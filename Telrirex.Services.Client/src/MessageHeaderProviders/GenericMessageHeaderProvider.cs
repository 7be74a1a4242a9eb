using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
    /// <summary>
    /// A provider for message headers
    /// </summary>
    /// <typeparam name="T">The value type of the header</typeparam>
    internal class GenericMessageHeaderProvider<T> : IMessageHeaderProvider
    {
        private MessageHeader Header { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericMessageHeaderProvider{T}" /> class.
        /// </summary>
        /// <param name="header">The header</param>
        /// <param name="value">The value</param>
        public GenericMessageHeaderProvider(string header, T value)
        {
            MessageHeader<T> messageheader = new MessageHeader<T>(value);
            // Every header built here uses this namespace, so only the header name tells headers
            // apart.
            Header = messageheader.GetUntypedHeader(header, "http://www.belrotia.com/Jet.Configuration.Shared");
        }

        /// <summary>
        /// Adds the messageheader to the message
        /// </summary>
        public MessageHeader GetMessageHeader()
        {
            // The header is built once at construction and the same instance is returned each
            // time, so its value never changes.
            return Header;
        }
    }
}
