/*
 * Checks that Log sends events to one logger and activities to another. Log appends a {_type}
 * placeholder to the caller's template, and the matching tag to the caller's values. The recording
 * logger stores only the level, template and values of the last Write call. Each assertion
 * therefore checks the single call that Log made to that logger.
 */
using System;
using System.Collections.Generic;
using SelviZa.Stelvio.Logging;
using SelviZa.Stelvio.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.SelviZa
{
    public class LogTests
    {
        [Fact]
        public void EventsAndActivitiesAreTaggedAfterTheCallersValues()
        {
            var events = new RecordingLogger();
            var activities = new RecordingLogger();
            var log = new Log(events, activities);

            // "a.txt" fills {Doc}, so the tag must come after it to line up with the appended
            // {_type}.
            log.Event(LogEventLevel.Warning, "Saved {Doc}", "a.txt");
            log.Activity("export");

            // The caller's template is kept and " {_type}" is added at its end.
            Assert.Equal((LogEventLevel.Warning, "Saved {Doc} {_type}"), (events.Level, events.Template));
            // "E" tags the event and follows the caller's values.
            Assert.Equal(new object[] { "a.txt", "E" }, events.Values);
            // An activity has its own template: the tag first, then a user ID, then the activity
            // name.
            Assert.Equal("{_type} {userId} {activity}", activities.Template);
            // "A" tags the activity. Index 1 holds the user ID, which is not checked.
            Assert.Equal("A", activities.Values[0]);
            Assert.Equal("export", activities.Values[2]);
        }

        /// <summary>
        /// Only Write is recorded. Exception throws, so a call that went through the exception path
        /// would fail the test.
        /// </summary>
        private sealed class RecordingLogger : ILogger
        {
            public LogEventLevel Level { get; private set; }
            public string Template { get; private set; }
            public object[] Values { get; private set; }
            public LogEventLevel MinimumLevel { get; set; }

            public void Write(LogEventLevel level, string messageTemplate, params object[] propertyValues)
            {
                (Level, Template, Values) = (level, messageTemplate, propertyValues);
            }

            public void Exception(Exception exception, string messageTemplate, params object[] propertyValues) => throw new NotSupportedException();
            public ILogger ForContext(string context) => this;
            public IDisposable PushProperty(string name, object value, bool destructureObjects = true) => null;
            public bool IsEnabledForLevel(LogEventLevel level) => true;
            public void Dispose() { }
        }
    }
}
