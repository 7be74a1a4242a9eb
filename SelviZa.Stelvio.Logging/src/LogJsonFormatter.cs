/*
 * Writes each Serilog event as one line of compact JSON. Each line holds UTC and local timestamps,
 * the template text, a hash of the template as event id, the level in the application's names, any
 * exception text, and the event's properties. The _type tag added by Log is removed from both the
 * template text and the properties. One object per line is the shape LogJsonFileUtility reads
 * back.
 */
using System;
using System.IO;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Compact;
using Serilog.Formatting.Json;
using AbstractionsLevel = SelviZa.Stelvio.Logging.Abstractions.LogEventLevel;

namespace SelviZa.Stelvio.Logging
{
    public class LogJsonFormatter : ITextFormatter
    {
        private readonly JsonValueFormatter _valueFormatter;

        public LogJsonFormatter(JsonValueFormatter valueFormatter = null)
        {
            // "$type" is the key the value formatter uses for a structured object's type tag.
            _valueFormatter = valueFormatter ?? new JsonValueFormatter("$type");
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            FormatEvent(logEvent, output, _valueFormatter);
            // The trailing newline keeps exactly one event per line.
            output.WriteLine();
        }

        private static void FormatEvent(LogEvent logEvent, TextWriter output, JsonValueFormatter valueFormatter)    
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            if (output == null) throw new ArgumentNullException(nameof(output));

            output.Write("{\"@utc\":\"");
            // "O" is the round-trip format: the UTC form ends in Z, while the DateTimeOffset form
            // keeps the local offset, such as +02:00.
            output.Write(logEvent.Timestamp.UtcDateTime.ToString("O"));
            output.Write("\",\"@local\":\"");
            output.Write(logEvent.Timestamp.ToString("O"));

            output.Write("\",\"@m\":");
            
            //Remove _type from message content
            string msgContent = logEvent.MessageTemplate.Text
                                                        .Replace("{_type}",string.Empty).Trim();
            // @m holds template text, not the rendered message, so placeholders such as {userId}
            // remain. For example, Event(level, "Hello") yields "Hello".
            JsonValueFormatter.WriteQuotedJsonString(msgContent, output);

            output.Write(",\"@i\":\"");
            // The hash is taken over the full template, including {_type}, so the same text logged
            // as an event and as an exception gets different ids.
            var id = EventIdHash.Compute(logEvent.MessageTemplate.Text);
            output.Write(id.ToString("x8"));
            output.Write('"');

            output.Write(",\"@l\":\"");
            // Writes the enum name, for example Detailed for a Debug event.
            output.Write(MapSerilogEventLevel(logEvent.Level));
            output.Write('"');

            if (logEvent.Exception != null)
            {
                output.Write(",\"@x\":");
                JsonValueFormatter.WriteQuotedJsonString(logEvent.Exception.ToString(), output);
            }

            foreach (var property in logEvent.Properties)
            {
                var name = property.Key;
                // Names starting with '@' get a second '@', so '@x' becomes '@@x' and cannot clash
                // with the @-fields written above.
                if (name.Length > 0 && name[0] == '@')
                {
                    name = '@' + name;
                }

                //Remove _type from structured data
                if (name.Equals("_type")) continue;

                output.Write(',');
                JsonValueFormatter.WriteQuotedJsonString(name, output);
                output.Write(':');
                valueFormatter.Format(property.Value, output);
            }

            output.Write('}');
        }
        
        /// <summary>
        /// Same table as LogEventLevelExtension.MapToApplication; the two must be changed together.
        /// </summary>
        private static AbstractionsLevel MapSerilogEventLevel(LogEventLevel logEventLevel)
        {
            switch (logEventLevel)
            {
                case LogEventLevel.Verbose:
                    return AbstractionsLevel.Detailed;
                case LogEventLevel.Information:
                    return AbstractionsLevel.Information;
                case LogEventLevel.Warning:
                    return AbstractionsLevel.Warning;
                case LogEventLevel.Error:
                    return AbstractionsLevel.Error;
                case LogEventLevel.Debug:
                    return AbstractionsLevel.Detailed;
                case LogEventLevel.Fatal:
                    return AbstractionsLevel.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logEventLevel), logEventLevel, null);
            }
        }
    }
}
