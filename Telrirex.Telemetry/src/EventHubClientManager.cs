/*
 * Builds and caches a single Event Hubs producer client for the telemetry code. GetClient creates
 * the client lazily under a lock. Creation fetches a JSON document over HTTP, reads two encrypted
 * fields from it, decrypts each with a fixed key and builds the client over AMQP WebSockets. Any
 * failure gives null. Because null is not cached, each later GetClient call repeats the fetch
 * until one attempt succeeds.
 */
using System;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Producer;
using Telrirex.Encryption;
using GartaDex;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;

namespace Telrirex.Telemetry
{
    static class EventHubClientManager
    {
        private const ulong ConnectionInfoKey = 0UL;

        private static readonly object _lockObject = new object();

        /// <summary>
        /// Shared by every caller once it is set. It stays null for as long as creation keeps
        /// failing.
        /// </summary>
        static EventHubProducerClient Client { get; set; }

        public static EventHubProducerClient GetClient()
        {
            // The lock stops concurrent first callers from each building a client and each
            // fetching the configuration.
            lock (_lockObject)
            {
                if (Client == null)
                {
                    Client = CreateEventHubClient();
                }
            }

            return Client;
        }

        static EventHubProducerClient CreateEventHubClient()
        {
            // The WebSockets transport carries AMQP over the HTTPS port rather than the raw AMQP
            // port.
            var options = new EventHubProducerClientOptions()
            {
                ConnectionOptions = new EventHubConnectionOptions()
                {
                    TransportType = EventHubsTransportType.AmqpWebSockets
                }
            };

            try
            {
                string jResult = string.Empty;
                HttpWebRequest infoRequest = (HttpWebRequest)WebRequest.Create(@"https://config.example/" + "AUV2" + "connectioninfo");
                // The timeout is ten seconds, given in milliseconds. If it expires, the request
                // throws, the catch below handles it and the method returns null.
                infoRequest.Timeout = 10000;
                infoRequest.Method = "GET";
                using (WebResponse response = infoRequest.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        using (var responseReader = new StreamReader(responseStream))
                        {
                            jResult = responseReader.ReadToEnd().Trim();
                        }
                    }
                }

                JObject connectionInfo = JObject.Parse(jResult);
                JToken eventHubName = connectionInfo["eventhubname"];
                JToken connectionString = connectionInfo["connectionstring"];
                // Both fields must be present and must decrypt to non-blank text. Otherwise
                // control falls through to the null return.
                if (eventHubName != null && connectionString != null)
                {
                    string eventHubNameResult = eventHubName.ToObject<string>().Decrypt(ConnectionInfoKey);
                    string connectionStringResult = connectionString.ToObject<string>().Decrypt(ConnectionInfoKey);
                    if (!string.IsNullOrWhiteSpace(eventHubNameResult) && !string.IsNullOrWhiteSpace(connectionStringResult))
                    {
                        return new EventHubProducerClient(connectionStringResult, eventHubNameResult, options);
                    }
                }

            }
            catch 
            {
                //no op
            }

            return null;
        }
    }
}
