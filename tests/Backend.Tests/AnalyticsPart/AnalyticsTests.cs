/*
 * Checks that analytics events reach the Event Hub sender as JSON. A recording client is put into
 * EventHubClientManager's private static Client by reflection. A session and a click are then
 * logged through an AnalyticsManagerBase subclass, and the test waits until both arrive. The
 * click's true flag comes out as 1.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json.Linq;
using Telrirex.Analytics;
using Telrirex.Analytics.Models;
using Xunit;

namespace Backend.Tests.AnalyticsPart
{
    public class AnalyticsTests
    {
        class RecordingClient : EventHubClient
        {
            public ConcurrentQueue<JObject> Sent { get; } = new ConcurrentQueue<JObject>();

            /// <summary>
            /// Each body is decoded as UTF-8 JSON and queued in a concurrent queue, since the test
            /// reads it while sends may still arrive.
            /// </summary>
            public override void Send(EventData data) => Sent.Enqueue(JObject.Parse(Encoding.UTF8.GetString(data.GetBytes())));
        }

        class Manager : AnalyticsManagerBase
        {
            public Manager() : base("Service Tier") { }

            public Guid StartSession(Guid userId) => LogSession(userId, true);

            public void LogAndWait(EventModelBase model, Guid sessionId) => Log(model, sessionId, true, shouldWait: true);
        }

        [Fact]
        public void Session_event_and_a_click_in_it_reach_the_sender_as_json_with_bools_as_bytes()
        {
            var client = new RecordingClient();
            typeof(EventHubClientManager).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, client);
            var manager = new Manager();
            var userId = Guid.NewGuid();

            var sessionId = manager.StartSession(userId);
            manager.LogAndWait(new ClickEvent("Ribbon_Run", true), sessionId);

            // Polls for up to 30 seconds until both events have been queued.
            Assert.True(SpinWait.SpinUntil(() => client.Sent.Count == 2, 30000));
            var session = client.Sent.Single(e => (int)e["EventType"] == (int)EventType.Session);
            var click = client.Sent.Single(e => (int)e["EventType"] == (int)EventType.Click);
            Assert.Equal((sessionId, userId, "Service Tier"), ((Guid)session["Id"], (Guid)session["UserId"], (string)session["Engine"]));
            Assert.Equal(("Ribbon_Run", "1", sessionId), ((string)click["Button"], click["MainRibbon"].ToString(), (Guid)click["SessionId"]));
        }
    }
}
