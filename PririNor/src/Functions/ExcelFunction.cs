using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;

namespace PririNor.Functions
{
    /// <summary>
    /// The function contract the engine's functions are written against (a minimum argument count
    /// checked before Execute, arguments as a list), on top of the EPPlus 4.5 function base.
    /// </summary>
    internal abstract class ExcelFunction : OfficeOpenXml.FormulaParsing.Excel.Functions.ExcelFunction
    {
        /// <summary>
        /// Calls with fewer arguments return #VALUE! without reaching Execute.
        /// </summary>
        public virtual int ArgumentMinLength => 0;

        public abstract CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context);

        public sealed override CompileResult Execute(IEnumerable<FunctionArgument> arguments, ParsingContext context)
        {
            IList<FunctionArgument> list = arguments as IList<FunctionArgument> ?? (arguments ?? Enumerable.Empty<FunctionArgument>()).ToList();
            if (list.Count < ArgumentMinLength)
                return new CompileResult(eErrorType.Value);

            return Execute(list, context);
        }

        /// <summary>
        /// EPPlus 4.5 has no spilled results: the cell gets the first value of the array, typed as
        /// given.
        /// </summary>
        protected CompileResult CreateDynamicArrayResult(object[] values, DataType dataType)
        {
            return values.Length == 0 ? CompileResult.Empty : new CompileResult(values[0], dataType);
        }
    }
}
