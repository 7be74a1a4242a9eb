/*
 * Parses a single text argument as a date and returns its serial number as the DATEVALUE
 * spreadsheet function, answering a wrong argument count, a range argument or unparsable text with
 * a value error.
 */
using GartaDex;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml.FormulaParsing.ExcelUtilities;
using OfficeOpenXml.FormulaParsing;
using System;

namespace PririNor.Functions.ExcelFunctions
{
    /// <summary>
    /// Converts a date represented by text to a serial number.
    /// </summary>
    internal class DateValueFunction : ExcelFunction
    {
        public const string Name = "DATEVALUE";

        /// <summary>
        /// The minimum is zero, so the rule of exactly one argument is checked in Execute instead.
        /// </summary>
        public override int ArgumentMinLength => 0;

        public override CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(DateValueFunction), nameof(Execute)))
            {
                if (arguments.Count() != 1)
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                if (arguments.First().IsExcelRange)
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                if (DateUtility.TryParseDate(ArgToString(arguments, 0).ExtractString(), out DateTime date))
                {
                    // ToOADate returns fractional days, so each later day adds 1 to the serial
                    // number and a noon time of day adds 0.5.
                    return GetResultByObject(date.ToOADate());
                }

                return new CompileResult(OfficeOpenXml.eErrorType.Value);
            }
        }
    }
}
