/*
 * Creates and caches one Event Hub client from connection details downloaded as JSON. GetClient
 * returns the cached client, or tries to create one when none exists; a failed attempt returns
 * null and is not cached, so the next call tries again. Creation reads two fields, passes each
 * through Decrypt, and builds the client only when both results are non-blank.
 */
using Jet.Encryption;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json.Linq;
using System.Net;
namespace Telrirex.Analytics
{
    internal static class EventHubClientManager
    {
        static EventHubClient Client { get; set; }

        public static EventHubClient GetClient()
        {
            if (Client == null)
            {
                Client = CreateEventHubClient();
            }
            return Client;
        }

        private static EventHubClient CreateEventHubClient()
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    var response = wc.DownloadString("https://go.analytics-config.example/analyticsconnectioninfo");
                    JObject connectionInfo = JObject.Parse(response);

                    JToken eventHubName = connectionInfo["eventhubname"];
                    JToken connectionString = connectionInfo["connectionstring"];

                    // If either field is missing or decrypts to blank, the method returns null;
                    // any exception along the way does the same.
                    if (eventHubName != null && connectionString != null)
                    {
                        var obfuscatedEventHubName = eventHubName.ToObject<string>();
                        var eventHub = obfuscatedEventHubName.Decrypt(7212867837166978287UL);
                        var obfuscatedConnectionString = connectionString.ToObject<string>();
                        var manager = obfuscatedConnectionString.Decrypt(7212867837166978287UL);

                        if (!string.IsNullOrWhiteSpace(eventHub) && !string.IsNullOrWhiteSpace(manager))
                        {
                            return EventHubClient.CreateFromConnectionString(manager, eventHub);
                        }
                    }
                }
            }
            catch { } // prevent any analytics exceptions from propogating outside of analytics

            return null;
        }
    }
}
