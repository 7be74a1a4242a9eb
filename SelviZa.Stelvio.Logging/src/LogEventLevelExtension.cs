/*
 * Converts between Serilog's six levels and the application's four, and reads the configured
 * minimum level. Mapping to the application folds Verbose and Debug into Detailed and Fatal into
 * Error, so a round trip loses detail: Debug becomes Detailed and then Verbose.
 */
using System;
using Microsoft.Extensions.Configuration;
using Serilog.Events;
using AbstractionsLevel = SelviZa.Stelvio.Logging.Abstractions.LogEventLevel;
using SerilogLevel = Serilog.Events.LogEventLevel;

namespace SelviZa.Stelvio.Logging
{
    public static class LogEventLevelExtension
    {
        public static AbstractionsLevel MapToApplication(this LogEventLevel logEventLevel)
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
                    // Only values outside Serilog's named levels reach this point, for example an
                    // integer cast to the enum.
                    throw new ArgumentOutOfRangeException(nameof(logEventLevel), logEventLevel, null);
            }
        }

        public static SerilogLevel MapToSerilog(this AbstractionsLevel level)
        {
            switch (level)
            {
                case AbstractionsLevel.Detailed:
                    return SerilogLevel.Verbose;
                case AbstractionsLevel.Information:
                    return SerilogLevel.Information;
                case AbstractionsLevel.Warning:
                    return SerilogLevel.Warning;
                case AbstractionsLevel.Error:
                    return SerilogLevel.Error;
                default:
                    // Any application level not listed falls back to Information instead of
                    // throwing.
                    return SerilogLevel.Information;
            }
        }

        public static SerilogLevel ParseSerilogLevel(string value)
        {
            // Enum.Parse here is case-sensitive and also accepts numeric text such as "3". An
            // unknown name throws ArgumentException.
            return (SerilogLevel) Enum.Parse(typeof(SerilogLevel), value);
        }

        public static SerilogLevel ReadLogLevelOrDefault(this IConfiguration configuration,
            SerilogLevel defaultValue = SerilogLevel.Information)
        {
            // Supports both forms of the Serilog setting: MinimumLevel as a plain value such as
            // "Warning", or as a section whose Default key holds the value next to Override
            // entries.
            var minLvl = configuration.GetSection("Serilog:MinimumLevel");

            var mininLvlSection = minLvl.Value != null ? minLvl : minLvl.GetSection("Default");

            var value = mininLvlSection.Value;

            // A missing or empty value gives defaultValue, but a present misspelt name still
            // throws from ParseSerilogLevel.
            if (string.IsNullOrEmpty(value)) return defaultValue;

            return ParseSerilogLevel(value);
        }
    }
}
