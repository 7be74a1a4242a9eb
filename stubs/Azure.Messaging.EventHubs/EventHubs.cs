// Stands in for the Azure.Messaging.EventHubs client (Event Hubs telemetry sender). Telemetry is
// dropped here: nothing is sent anywhere. Only the members the telemetry library calls.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Azure.Messaging.EventHubs
{
    public class EventData
    {
        public EventData(byte[] eventBody)
        {
            Body = eventBody;
        }

        public byte[] Body { get; }
    }

    public enum EventHubsTransportType
    {
        AmqpTcp,
        AmqpWebSockets
    }

    public class EventHubConnectionOptions
    {
        public EventHubsTransportType TransportType { get; set; }
    }
}

namespace Azure.Messaging.EventHubs.Producer
{
    public class EventHubProducerClientOptions
    {
        public EventHubConnectionOptions ConnectionOptions { get; set; } = new EventHubConnectionOptions();
    }

    public class EventHubProducerClient
    {
        /// <summary>For mocking, as in the real client.</summary>
        protected EventHubProducerClient()
        {
        }

        public EventHubProducerClient(string connectionString, string eventHubName, EventHubProducerClientOptions clientOptions)
        {
        }

        /// <summary>Drops the batch.</summary>
        public virtual Task SendAsync(IEnumerable<EventData> eventBatch, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }
    }
}
