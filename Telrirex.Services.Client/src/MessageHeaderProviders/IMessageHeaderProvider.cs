/*
 * Supplies a WCF message header on each call; ServiceClientBase holds an array of these providers.
 */
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.MessageHeaderProviders
{
    internal interface IMessageHeaderProvider
    {
        MessageHeader GetMessageHeader();
    }
}
