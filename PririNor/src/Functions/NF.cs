/*
 * Evaluates NF calls. It converts at most 20 arguments, builds an NFFunction from them and returns
 * its value through the reflected EPPlus result factory. When the first argument is empty and a
 * record is on the ExecutionContext record stack, the query is keyed to that record's data source
 * and company. Results come from the shared cache when present, otherwise from ExecuteQuery.
 */
using System.Linq;
using GartaDex;
using OfficeOpenXml;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using PririNor.Engine;
using PririNor.Extensions;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.Exceptions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;

namespace PririNor.Functions
{
    internal class NF : FunctionBase
    {
        public const string NFFormat = "[{0}]!NF";

        protected override CompileResult ExecuteJetFunction(System.Collections.Generic.IList<FunctionArgument> arguments, ParsingContext context)
        {
            if (arguments.Count() > 20)
            {
                return new CompileResult(eErrorType.Value);
            }
            // -1 is passed as the function id. The context serves here only to supply the
            // worksheet for ConvertArguments.
            var functionContext = new FunctionContext(-1, context, arguments);
            var arr = ConvertArguments(arguments, functionContext.Worksheet);
            var error = arr.FirstOrDefault() as ExcelErrorValue;
            if (error != null)
            {
                return (CompileResult)EPPlus.EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { error }, new[] { typeof(object) });
            }
            var function = new NFFunction(arr);

            string dataSourceName = null;
            string company = null;
            if (string.IsNullOrEmpty(arr[0].ExtractString()) && ExecutionContext.Instance.RecordStack.Any())
            {
                // Peek leaves the record on the stack for later calls.
                function.QueryInfo.Key = ExecutionContext.Instance.RecordStack.Peek();

                //If its null we throw this away
                if (function.QueryInfo.Key == null)
                    return (CompileResult)EPPlus.EPPlusUtility.InvokeMethod(ResultFactory, null,
                        "Create", new object[] { string.Empty }, new[] { typeof(object) });
                
                // The record's data source and company override the function's own in
                // ExecuteQuery.
                dataSourceName = function.QueryInfo.Key.DataSource;
                company = function.QueryInfo.Key.Company;
            }

            // A cached null counts as a miss, so the query runs again.
            var result = GetCachedResult(function) ?? ExecuteQuery(function, false, dataSourceName, company);

            ReportEngine.PrefetchFunctionQuery(function, context);
            // A float result is widened to double before it is wrapped.
            if (result is float)
            {
                result = System.Convert.ToDouble(result);
            }

            return (CompileResult)EPPlus.EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { result }, new[] { typeof(object) });
        }
    }
}
