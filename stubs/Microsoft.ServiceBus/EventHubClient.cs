// Stands in for Microsoft.ServiceBus.Messaging (WindowsAzure.ServiceBus, not served): the older
// Event Hubs telemetry sender. Telemetry is dropped here: nothing is sent anywhere. Only the
// members the analytics library calls.
namespace Microsoft.ServiceBus.Messaging
{
    public class EventData
    {
        readonly byte[] myBytes;

        public EventData(byte[] byteArray)
        {
            myBytes = byteArray;
        }

        public byte[] GetBytes()
        {
            return myBytes;
        }
    }

    public class EventHubClient
    {
        protected EventHubClient()
        {
        }

        public static EventHubClient CreateFromConnectionString(string connectionString, string path)
        {
            return new EventHubClient();
        }

        /// <summary>Drops the event.</summary>
        public virtual void Send(EventData data)
        {
        }
    }
}
