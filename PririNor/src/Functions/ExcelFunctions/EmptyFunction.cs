/*
 * Spreadsheet function that reads none of its arguments and returns an empty string result.
 */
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
    /// Returns a blank empty string.
    /// </summary>
    /// <seealso cref="OfficeOpenXml.FormulaParsing.Excel.Functions.ExcelFunction" />
    internal class EmptyFunction : ExcelFunction
    {
        /// <summary>
        /// A zero minimum lets the function be called with no arguments; any arguments passed are
        /// ignored.
        /// </summary>
        public override int ArgumentMinLength => 0;

        public override CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(EmptyFunction), nameof(Execute)))
            {
                // The value is paired with DataType.String, so the result is text of length zero.
                return CreateResult((string.Empty), DataType.String); 
            }
        }
    }
}
