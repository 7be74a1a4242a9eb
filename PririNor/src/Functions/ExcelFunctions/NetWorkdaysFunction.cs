/*
 * Counts working days for NETWORKDAYS: the first two arguments are parsed as start and end dates,
 * an optional third supplies holidays, and the inclusive span is walked day by day, counting
 * Monday to Friday dates not in the holiday list. Dates given in reverse order are swapped before
 * counting and the count is negated afterwards. More than three arguments, or any date or holiday
 * that fails to parse, yields a value error.
 */
using PririNor.EPPlus;
using GartaDex;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using OfficeOpenXml.FormulaParsing;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;

namespace PririNor.Functions.ExcelFunctions
{
    /// <summary>
    /// Returns the number of workdays between two dates.
    /// </summary>
    internal class NetWorkdaysFunction : ExcelFunction
    {
        public const string Name = "NETWORKDAYS";

        public override int ArgumentMinLength => 2;

        public override CompileResult Execute(IList<FunctionArgument> arguments, OfficeOpenXml.FormulaParsing.ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(NetWorkdaysFunction), nameof(Execute)))
            {
                // With ArgumentMinLength at 2, only the upper bound of three arguments is checked
                // here.
                if (arguments.Count() > 3)
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                // Both dates are turned to text first and then tried against each format in
                // TryParseDate.
                if (!TryParseDate(ArgToString(arguments, 0), out DateTime startDate) || !TryParseDate(ArgToString(arguments, 1), out DateTime endDate))
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                // A single unparsable holiday fails the whole call rather than being skipped.
                if (!TryGetHolidayDates(arguments, out List<DateTime> holidays))
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                // The swap works through ref locals so GetWorkDays always gets start on or before
                // end; a Friday start with the previous Monday as end counts 5 and returns -5.
                var shouldNegateValue = ShouldNegateValue(ref startDate, ref endDate);

                var workingDays = GetWorkDays(startDate, endDate, holidays);

                return GetResultByObject(shouldNegateValue ? -workingDays : workingDays);
            }
        }

        private bool ShouldNegateValue(ref DateTime startDate, ref DateTime endDate)
        {
            var shouldNegateValue = false;
            if (startDate > endDate)
            {
                SwapDates(ref startDate, ref endDate);
                shouldNegateValue = true;
            }

            return shouldNegateValue;
        }

        /// <summary>
        /// Leaves an empty list when there is no third argument; otherwise it handles a cell range,
        /// a collection of arguments, or a single value.
        /// </summary>
        private bool TryGetHolidayDates(IEnumerable<FunctionArgument> arguments, out List<DateTime> holidays)
        {
            holidays = new List<DateTime>();
            if (arguments.Count() == 3)
            {
                var holidayArg = arguments.ElementAt(2);

                // Single or multi-dimensional value range expression.
                if (holidayArg.IsExcelRange)
                {
                    foreach (var cell in holidayArg.ValueAsRangeInfo)
                    {
                        // Blank cells are skipped, so a partly filled holiday range is accepted.
                        if (cell.Value == null)
                        {
                            continue;
                        }

                        if (TryParseDate(cell.Value.ToString(), out DateTime date))
                        {
                            holidays.Add(date);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else if (holidayArg.ValueFirst is IEnumerable<FunctionArgument> functionArguments)
                {
                    // For some reason dates passed as arguments or as a collection evaluate differently. So we can't take ValueFirst as a 
                    // a collection automatically.
                    foreach (var functionArgument in functionArguments)
                    {
                        if (TryParseDate(functionArgument.Value.ToString(), out DateTime date))
                        {
                            holidays.Add(date);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Other types.
                    if (TryParseDate(holidayArg.ValueFirst.ToString(), out DateTime date))
                    {
                        holidays.Add(date);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Both ends are inclusive: Monday through the next Monday counts 6, and 5 if that
        /// Wednesday is a holiday.
        /// </summary>
        private int GetWorkDays(DateTime startDate, DateTime endDate, List<DateTime> holidays)
        {
            var date = startDate;
            var workingDays = 0;

            while (date <= endDate)
            {
                // List.Contains compares whole DateTime values, so a holiday matches only when its
                // time of day equals that of the walked date.
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday && !holidays.Contains(date))
                {
                    workingDays++;
                }
                // AddDays keeps the start's time of day on every walked date.
                date = date.AddDays(1);
            }

            return workingDays;
        }

        private void SwapDates(ref DateTime value1, ref DateTime value2)
        {
            var swapValue = value1;
            var temp = value2;

            value2 = swapValue;
            value1 = temp;
        }

        /// <summary>
        /// Tries the general date parser, then three fixed patterns with invariant-culture month
        /// names, then a serial number; the first success wins.
        /// </summary>
        private bool TryParseDate(object value, out DateTime date)
        {
            var val = value.ToString();

            // Common dates
            if (DateUtility.TryParseDate(val, out date))
            {
                return true;
            }

            // Serial number dates
            // default cell style is "dd-MMM-yyyy"
            if (DateTime.TryParseExact(val, "dd-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return true;
            }

            if (DateTime.TryParseExact(val, "dd-MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return true;
            }

            if (DateTime.TryParseExact(val, "dd-MMMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return true;
            }

            // Serial parsing comes last, so text that any earlier pattern accepts is never read as
            // a serial number.
            if (DateUtility.TryParseSerialDate(val, out date))
            {
                return true;
            }

            return false;
        }
    }
}
