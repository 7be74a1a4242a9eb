/*
 * Computes DAYS as the whole-day difference between a first argument taken as the end date and a
 * second taken as the start date, with a value error when either cannot be read as a date.
 */
using GartaDex;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using System.Collections.Generic;
using System.Linq;
using System;

namespace PririNor.Functions.ExcelFunctions
{
    /// <summary>
    /// Returns the number of days between two dates
    /// </summary>
    internal class DaysFunction : ExcelFunction
    {
        public const string Name = "DAYS";
        
        public override int ArgumentMinLength => 2;

        public override CompileResult Execute(IList<FunctionArgument> arguments, OfficeOpenXml.FormulaParsing.ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(DaysFunction), nameof(Execute)))
            {
                if (!TryParseArgumentDateValueAtIndex(arguments, 0, out DateTime endDate) || !TryParseArgumentDateValueAtIndex(arguments, 1, out DateTime startDate))
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                var workdays = endDate - startDate;

                // TimeSpan.Days drops partial days and keeps the sign: an end 2 days and 6 hours
                // after the start gives 2, and the reverse order gives -2.
                return GetResultByObject(workdays.Days);
            }
        }

        /// <summary>
        /// A null argument counts as serial date 0; any other value goes through
        /// TryParseDateObject, whose error type is discarded, and only that parse failing returns
        /// false.
        /// </summary>
        private bool TryParseArgumentDateValueAtIndex(IEnumerable<FunctionArgument> arguments, int index, out DateTime date)
        {
            var value = arguments.ElementAt(index).Value;

            if (value == null)
            {
                date = DateTime.FromOADate(0);
            }
            else
            {
                if(!EPPlus.EPPlusUtility.TryParseDateObject(value, out date, out var errorType))
                    return false;
            }

            return true;
        }

    }
}
