/*
 * Checks that events logged through TelemetryManagerBase reach an Event Hubs producer as UTF-8
 * JSON. Each test uses reflection to put a recording client into the non-public static Client
 * property of EventHubClientManager, then logs through a Manager subclass that exposes the
 * protected session and waited-log calls. Because that property is static, every test sets its own
 * client before logging.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Producer;
using Newtonsoft.Json.Linq;
using Telrirex.Telemetry;
using Telrirex.Telemetry.Models;
using Xunit;

namespace Backend.Tests.TelemetryPart
{
    public class TelemetryTests
    {
        /// <summary>
        /// Decodes each event body as UTF-8 JSON and queues it instead of sending it anywhere. The
        /// concurrent queue allows sends to arrive on threads other than the test's.
        /// </summary>
        class RecordingClient : EventHubProducerClient
        {
            public ConcurrentQueue<JObject> Sent { get; } = new ConcurrentQueue<JObject>();

            public override Task SendAsync(IEnumerable<EventData> eventBatch, CancellationToken cancellationToken = default)
            {
                foreach (var e in eventBatch)
                {
                    Sent.Enqueue(JObject.Parse(Encoding.UTF8.GetString(e.Body.ToArray())));
                }
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Each send is held back for half a second before it is recorded. A log call that returned
        /// without waiting would therefore leave Sent empty at the assertion.
        /// </summary>
        class SlowClient : RecordingClient
        {
            public override async Task SendAsync(IEnumerable<EventData> eventBatch, CancellationToken cancellationToken = default)
            {
                await Task.Delay(500);
                await base.SendAsync(eventBatch, cancellationToken);
            }
        }

        class Manager : TelemetryManagerBase
        {
            /// <summary>
            /// The engine name passed here is the value the session event must carry in its Engine
            /// field.
            /// </summary>
            public Manager() : base("Excel") { }

            /// <summary>
            /// Returns the new session's id, which the tests then pass along with the events logged
            /// in that session.
            /// </summary>
            public Guid StartSession() => LogSession(true);

            public void LogAndWait(EventModelBase model, Guid sessionId) => Log(model, sessionId, true, shouldWait: true);
        }

        [Fact]
        public void Session_event_and_a_click_in_it_reach_the_sender_as_json_with_bools_as_bytes()
        {
            var client = new RecordingClient();
            typeof(EventHubClientManager).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, client);
            var manager = new Manager();

            var sessionId = manager.StartSession();
            manager.LogAndWait(new ClickEvent("Ribbon_Run", true), sessionId);

            // SpinUntil polls for up to 30 seconds until both the session event and the click are
            // queued, and fails the test if they never arrive.
            Assert.True(SpinWait.SpinUntil(() => client.Sent.Count == 2, 30000));
            var session = client.Sent.Single(e => (int)e["EventType"] == (int)EventType.Session);
            var click = client.Sent.Single(e => (int)e["EventType"] == (int)EventType.Click);
            Assert.Equal((sessionId, "Excel", "2.0"), ((Guid)session["Id"], (string)session["Engine"], (string)session["EventVersion"]));
            // MainRibbon was logged as true and must appear in the JSON as 1, a byte rather than a
            // JSON boolean.
            Assert.Equal(("Ribbon_Run", "1", sessionId), ((string)click["Button"], click["MainRibbon"].ToString(), (Guid)click["SessionId"]));
        }

        [Fact]
        public void A_waited_log_returns_only_once_the_event_was_sent()
        {
            var client = new SlowClient();
            typeof(EventHubClientManager).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, client);

            new Manager().LogAndWait(new ClickEvent("Ribbon_Run", true), Guid.NewGuid());

            Assert.Single(client.Sent);
        }

        [Fact]
        public void Drag_drop_event_sent_in_a_session_reads_into_its_table_row_with_the_session_id()
        {
            var client = new RecordingClient();
            typeof(EventHubClientManager).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, client);
            var sessionId = Guid.NewGuid();

            new Manager().LogAndWait(new DragDropEvent("Browser_DoTableDragDrop", true, "Table", "Report"), sessionId);

            // ToObject maps the JSON onto the DragDrop table entity, so the event's field names
            // must match that row's properties.
            var row = client.Sent.Single().ToObject<Telrirex.Telemetry.Entities.DragDrop>();
            Assert.Equal(("Browser_DoTableDragDrop", sessionId.ToString()), (row.Item, row.SessionId.ToString()));
        }
    }
}
