/*
 * Collects formula-parser diagnostics and passes them to LogBuilder. These are messages and
 * exceptions, optionally preceded by the worksheet and address of the cell being parsed, plus
 * per-function call counts and summed timings. Every public logging method catches its own
 * exceptions and logs them, so none reaches the parser. Counts and timings build up between
 * reports. Every 500th counted cell writes a summary and clears both tallies, while the cell
 * counter and start time keep running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml.FormulaParsing.Logging;
using OfficeOpenXml.FormulaParsing;

namespace PririNor.Functions
{
    internal class FormulaParserLogger : IFormulaParserLogger
    {
        /// <summary>
        /// Captured when the logger is constructed. The summary's elapsed time is measured from
        /// here, so it covers every cell counted so far, not just the last 500.
        /// </summary>
        DateTime StartTime { get; } = DateTime.Now;
        private int Count { get; set; }
        /// <summary>
        /// Call count per function name since the last summary. It is cleared after each report and
        /// on Dispose.
        /// </summary>
        private Dictionary<string, int> Functions { get; } = new Dictionary<string, int>();
        /// <summary>
        /// Summed milliseconds per function name since the last summary. The timed LogFunction
        /// overload feeds it, and the summary divides it by the call count to print an average.
        /// </summary>
        private Dictionary<string, long> FunctionPerformance { get; } = new Dictionary<string, long>();

        public void Log(Exception ex)
        {
            if (ex == null) return;
            try { LogBuilder.WriteException(ex); } catch (Exception x) { LogBuilder.WriteException(x); }
        }

        public void Log(ParsingContext context, Exception ex)
        {
            if (ex == null) return;
            // The cell's location is written before the exception so the two entries appear
            // together. A failure in either step is logged in place of the original exception.
            try { WriteAddressInfo(context); LogBuilder.WriteException(ex); } catch(Exception x) { LogBuilder.WriteException(x); }
        }

        public void Log(ParsingContext context, string message)
        {
            try { WriteAddressInfo(context); LogBuilder.WriteMessage(LogLevel.All, message); } catch (Exception x) { LogBuilder.WriteException(x); }
        }

        public void Log(string message)
        {
            try { LogBuilder.WriteMessage(LogLevel.All, message); } catch (Exception x) { LogBuilder.WriteException(x); }
        }

        public void LogCellCounted()
        {
            try
            {
                Count++;
                // Reports only on multiples of 500, e.g. the 500th and 1000th calls. Other calls
                // just increment.
                if ((Count % 500) == 0)
                {
                    using var activity = LogBuilder.BeginActivity(LogLevel.All, "FormulaParserLogger_LogCellCounted");
                    TimeSpan ts = (DateTime.Now.Subtract(StartTime));
                    LogBuilder.WriteMessage(LogLevel.All, $"{Count} cells parsed, time {ts.TotalSeconds} seconds");
                    // Functions are listed most-called first.
                    foreach(var key in Functions.Keys.OrderByDescending(x => Functions[x]).ToList())
                    {
                        string message = $"{key} - {Functions[key]}";
                        if ( FunctionPerformance.TryGetValue(key, out var performance))
                        {
                            // Integer division of summed milliseconds by call count, e.g. 10 ms
                            // over 4 calls prints 2. A function that was timed but never counted
                            // is not listed, since only keys of Functions are visited.
                            message += $" - avg: {performance/Functions[key]} milliseconds";
                        }

                        LogBuilder.WriteMessage(LogLevel.All, message);
                    }
                    // Clearing starts a fresh reporting window. Count and StartTime are not reset,
                    // so cell totals and elapsed time keep growing.
                    Functions.Clear();
                    FunctionPerformance.Clear();
                }
            }
            catch (Exception x) { LogBuilder.WriteException(x); }
        }

        public void LogFunction(string function)
        {
            if (string.IsNullOrEmpty(function))
                return;
            if (!Functions.ContainsKey(function))
            {
                Functions.Add(function, 0);
            }

                Functions[function]++;
          
        }

        public void LogFunction(string function, long milliseconds)
        {
            if (string.IsNullOrEmpty(function)) return;
            // Creates the entry at zero on first sight so the addition below has a key to add to.
            if (!FunctionPerformance.ContainsKey(function)) FunctionPerformance[function] = 0;
            FunctionPerformance[function] += milliseconds;
        }

        public void Dispose()
        {
            // Only the tallies are cleared. Count and StartTime are unchanged.
            Functions.Clear();
            FunctionPerformance.Clear();
        }

        private void WriteAddressInfo(ParsingContext context)
        {
            var address = context.CurrentCell;
            var worksheet = context.CurrentWorksheet;
            // Nothing is written when the current cell address is null or empty.
            if (!string.IsNullOrEmpty(address.Address))
            {
                LogBuilder.WriteMessage(LogLevel.All, "Worksheet: " + worksheet.Name);
                LogBuilder.WriteMessage(LogLevel.All, "Address: " + address.Address);
            }
        }
    }
}
