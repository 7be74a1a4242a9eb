/*
 * Base class for custom spreadsheet functions. Execute wraps each subclass's ExecuteJetFunction:
 * it records the formula cell once expansion is complete, sends telemetry on success, and on
 * failure writes the message into the cell and returns an Excel error. Subclasses convert
 * arguments with ConvertArguments, then call GetCachedResult and ExecuteQuery, which share
 * ExecutionContext's Cache, LastFunction and LastResult. RecordFunctionTelemetry reports whatever
 * those calls left there. Several EPPlus internals are reached by reflection through
 * EPPlusUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using PririNor.EPPlus;
using GartaDex;
using PririNor.Engine;
using PririNor.Extensions;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.Exceptions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using OfficeOpenXml.FormulaParsing.LexicalAnalysis;
using static OfficeOpenXml.FormulaParsing.ExcelDataProvider;
using GartaDex.Resources;
using Microsoft.VisualBasic;
using Environment = System.Environment;

namespace PririNor.Functions
{
    internal abstract class FunctionBase : ExcelFunction
    {
        /// <summary>
        /// Field-type code compared against NavFieldInfo.Type in UpdateOptionName to pick out
        /// option fields.
        /// </summary>
        private const int NavOptionFieldType = 35583;

        /// <summary>
        /// Looked up by type name through EPPlusUtility.GetTypeForEPPlusInternalClass. Subclasses
        /// invoke its static Create(object) by reflection to wrap a raw value in a CompileResult.
        /// </summary>
        protected static Type ResultFactory { get; } = EPPlusUtility.GetTypeForEPPlusInternalClass("OfficeOpenXml.FormulaParsing.ExpressionGraph.CompileResultFactory");

        #region FunctionContext
        /// <summary>
        /// Snapshot of where a function is evaluated. With a current cell address, Row, Column and
        /// Worksheet come from that cell. Without one, Row and Column stay 0, Worksheet stays null
        /// and IsInCell is false.
        /// </summary>
        protected class FunctionContext
        {
            public IEnumerable<FunctionArgument> Arguments { get; }
            public ParsingContext ParsingContext { get; }
            public ExcelWorksheet Worksheet { get; }
            public int Row { get; }
            public int Column { get; }
            public int RowShift { get; }
            public int ColumnShift { get; }
            public int FunctionId { get; }
            public bool IsInCell { get; }
            public FunctionContext(int functionId, ParsingContext parsingContext, IEnumerable<FunctionArgument> arguments)
            {
                FunctionId = functionId;
                ParsingContext = parsingContext;
                Arguments = arguments;

                Row = 0;
                Column = 0;

                FormulaCellAddress address = parsingContext.CurrentCell;

                if (!string.IsNullOrEmpty(address.Address))
                {
                    var rangeAddress = new FormulaRangeAddress(parsingContext, address.Address);
                    // ExcelDataProvider is read by reflection, and its GetRange(string, int, int,
                    // int, int) is called the same way, only to obtain the worksheet the cell
                    // belongs to.
                    object provider = EPPlusUtility.GetProperty(parsingContext.GetType(), parsingContext, "ExcelDataProvider");
                    IRangeInfo current = (IRangeInfo)EPPlusUtility.InvokeMethod(provider.GetType(), provider, "GetRange", new object[] { rangeAddress.WorksheetName, rangeAddress.FromRow, rangeAddress.FromCol, rangeAddress.ToRow, rangeAddress.FromCol },
                                                        new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) });
                    Row = rangeAddress.FromRow;
                    Column = rangeAddress.FromCol;
                    Worksheet = current.Worksheet;
                }
                // True only for a positive row and column, e.g. Row 3 and Column 2. It is false
                // whenever no address was available.
                IsInCell = Row > 0 && Column > 0;
            }

            public override string ToString()
            {
                return string.Empty;
            }
        }
        #endregion

        protected abstract CompileResult ExecuteJetFunction(IList<FunctionArgument> arguments, ParsingContext context);

        public override int ArgumentMinLength => 0;

        public override CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context)
        {
            try
            {
                // Cell positions are recorded only after ExecutionContext reports expansion as
                // complete.
                if (ExecutionContext.Instance.ExpansionComplete)
                    CacheJetFunction(context);
                var result = ExecuteJetFunction(arguments, context);
                // Runs after the subclass returns, so it sees the LastFunction and LastResult left
                // behind by that subclass's GetCachedResult or ExecuteQuery calls.
                RecordFunctionTelemetry();
                return result;
            }
            catch (Exception x)
            {
                // WriteError records the exception type name in telemetry and writes the message
                // into the formula cell. The call below records the message text as a second
                // telemetry entry.
                WriteError(context, x);
                // Cleared so that no result from the failed call stays behind as the latest
                // result.
                ExecutionContext.Instance.LastResult = null;
                ExecutionContext.Instance.TelemetryManager.RecordException(x.Message, 
                    ExecutionContext.Instance.TelemetryManager.RunId, 
                    x is BelroTiaException);
                // An ExcelErrorValueException keeps its own error value. Any other exception
                // becomes #VALUE!.
                return x is ExcelErrorValueException err ? new CompileResult(err.ErrorValue) : new CompileResult(eErrorType.Value);
            }
        }

        /// <summary>
        /// Records telemetry data for the last successfully executed Jet function.
        /// Uses ExecutionContext.Instance.LastFunction which holds the function that just ran.
        /// </summary>
        protected virtual void RecordFunctionTelemetry()
        {
            try
            {
                var function = ExecutionContext.Instance.LastFunction;
                if (function == null) return;

                byte functionTypeId = Convert.ToByte(function.FunctionType);

                byte dataSourceType = Convert.ToByte(Shared.DataSourceType.NoDataSource);
                // Name precedence is the function's own DataSourceName, then the query key's data
                // source. GetDataSourceName falls back to the context default if both are empty. A
                // name missing from DataSources keeps the NoDataSource type.
                string dsName = string.IsNullOrEmpty(function.DataSourceName)
                    ? function.QueryInfo?.Key?.DataSource
                    : function.DataSourceName;
                if (ExecutionContext.Instance.DataSources.TryGetValue(
                        GetDataSourceName(function, dsName),
                        out var ds))
                {
                    dataSourceType = Convert.ToByte(ds.Type);
                }

                // The query key's table takes precedence over QueryInfo.Table.
                string tableName = !string.IsNullOrEmpty(function.QueryInfo?.Key?.Table)
                    ? function.QueryInfo?.Key?.Table
                    : function.QueryInfo.Table;

                // Count rows: for list results (object[]), count elements; 0 if null/empty
                int rowCount = 1;
                var result = ExecutionContext.Instance.LastResult;
                // Examples: a three-element object[] counts 3, an empty string counts 0, and any
                // other value with a non-empty extracted string counts 1.
                if (result is object[] arr && !(result is byte[]))
                {
                    rowCount = arr.Length;
                }
                else if (string.IsNullOrEmpty(result.ExtractString()))
                {
                    rowCount = 0;
                }

                ExecutionContext.Instance.TelemetryManager.RecordFunction(
                    functionTypeId,
                    function.TelemetryWhat,
                    dataSourceType,
                    tableName,
                    rowCount);
            }
            catch
            {
                // Never break function execution due to telemetry recording error.
            }
        }

        /// <summary>
        /// Turns formula arguments into a flat object array for the query layer, converting Excel
        /// error values to integer codes along the way. A nested argument list becomes a single
        /// object[] entry, and a "||" string can be evaluated first when requested.
        /// </summary>
        protected object[] ConvertArguments(IEnumerable<FunctionArgument> arguments, ExcelWorksheet currentWorksheet, bool evaluateBarBarStrings = false, bool expandFiltersEquals = false)
        {
            var argList = arguments.ToList();
            var convertedArguments = new List<object>();
            int i = 0;
            for (; i < argList.Count; i++)
            {
                FunctionArgument currentArgument = argList[i];
                var valueAsString = currentArgument.Value.ExtractString();
                // With filter expansion on, an argument equal to JetTags.Filters is not emitted
                // itself. The next argument is consumed (i moves past it) and each of its values
                // is appended separately, so the output can hold more entries than the input.
                if (expandFiltersEquals && JetTags.AreEqual(valueAsString, JetTags.Filters))
                {
                    //Next value should have filters
                    var filterArgument = argList[++i];
                    var filtersAsRange = filterArgument.ValueAsRangeInfo;
                    if (filtersAsRange != null)
                    {
                        var values = filtersAsRange.AllValues().Select(value => ConvertErrorCode(value));
                        convertedArguments.AddRange(values);
                    }
                    else
                    {
                        if (filterArgument.Value is List<FunctionArgument> filterArguments)
                        {
                            convertedArguments.AddRange(filterArguments.Select(arg => ConvertErrorCode(arg.Value)));
                        }
                        else
                        {
                            // Filters given in any other form fail the call. When this runs inside
                            // ExecuteJetFunction, Execute turns the exception into #VALUE!.
                            throw new InvalidOperationException("The function had filters= whose value could not be parsed.");
                        }
                    }
                }
                else if (currentArgument.Value is List<FunctionArgument> functionArgument)
                {
                    convertedArguments.Add(functionArgument.Select(fa => (object)ConvertErrorCode(fa.Value)).ToArray());
                }
                else if (currentArgument.IsExcelRange)
                {
                    var fromAddress = new ExcelCellAddress(currentArgument.ValueAsRangeInfo.Address.FromRow, currentArgument.ValueAsRangeInfo.Address.FromCol);
                    var toAddress = new ExcelCellAddress(currentArgument.ValueAsRangeInfo.Address.ToRow, currentArgument.ValueAsRangeInfo.Address.ToCol);
                    // Both bounds are inclusive, e.g. B2:C4 gives 4 - 2 + 1 = 3 rows and 3 - 2 + 1
                    // = 2 columns, so an object[3,2].
                    int rowCount = toAddress.Row - fromAddress.Row + 1;
                    int colCount = toAddress.Column - fromAddress.Column + 1;

                    object[,] latticeValues = new object[rowCount, colCount];
                    for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                    {
                        for (int colIndex = 0; colIndex < colCount; colIndex++)
                        {
                            latticeValues[rowIndex, colIndex] = ConvertErrorCode(currentArgument.ValueAsRangeInfo.GetOffset(rowIndex, colIndex));
                        }
                    }

                    // A single-cell range is passed as its value instead of a 1x1 array.
                    if (rowCount == 1 && colCount == 1)
                    {
                        convertedArguments.Add(ConvertErrorCode(latticeValues[0, 0]));
                    }
                    else
                    {
                        convertedArguments.Add(ConvertErrorCode(latticeValues));
                    }
                }
                else if (evaluateBarBarStrings && valueAsString.StartsWith("||"))
                {
                    convertedArguments.Add(ConvertErrorCode(BarBar.Evaluate(valueAsString, currentWorksheet)));
                }
                else
                {
                    convertedArguments.Add(ConvertErrorCode(currentArgument.Value));
                }
            }

            // i counts input arguments consumed, not output entries. With fewer than 23 consumed,
            // 23 - i nulls are appended. For example, 5 plain arguments gain 18 trailing nulls and
            // give a 23-element array.
            if (i < 23)
            {
                convertedArguments.AddRange(new object[23 - i]);
            }

            return convertedArguments.ToArray();
        }

        internal static object ConvertErrorValue(object singleValue)
        {
            // An ExcelErrorValue becomes the integer value of its eErrorType. Anything else is
            // returned unchanged.
            return (singleValue is ExcelErrorValue err) ? (int)err.Type : singleValue;
        }

        private object ConvertErrorCode(object value)
        {
            switch (value)
            {
                // Strings do not match this case because IEnumerable<char> is not an
                // IEnumerable<object>, so they fall to the default. Object sequences are converted
                // element by element into a new array.
                case IEnumerable<object> values:
                    //Excel will auto-truncate these into the top corner cell if the function has only one parameter 
                    //This is documented in the IF function
                    //This is required to support errors being passed to functions and being able to execute the function with the error codes like 
                    //FIND("a", #N/A)
                    return values.Select(v => ConvertErrorValue(v)).ToArray();

                default:
                    return ConvertErrorValue(value);
            }
        }

        protected object GetCachedResult(JetFunction function)
        {
            // LastFunction is set and LastResult is cleared before the lookup. On a miss,
            // telemetry therefore sees no result until ExecuteQuery stores one. A cached null
            // looks the same as a miss, so callers that fall back to ExecuteQuery with ?? run the
            // query again.
            ExecutionContext.Instance.LastResult = null;
            ExecutionContext.Instance.LastFunction = function;
            if (!ExecutionContext.Instance.Cache.ContainsKey(function))
            {
                return null;
            }

            var cachedResult = ExecutionContext.Instance.Cache[function];
            ExecutionContext.Instance.LastResult = cachedResult;
            return cachedResult;
        }

        /// <summary>
        /// Produces the value for a function and stores it as both the cached and the last result.
        /// Lookups with static values are the exception: they return null without touching either.
        /// A non-null dataSourceName or company overrides the function's own.
        /// </summary>
        protected virtual object ExecuteQuery(JetFunction function, bool isShowQuery, string dataSourceName = null, string company = null)
        {
            if (function.FunctionType == FunctionTypes.Utility)
            {
                var utilityResult = UtilityEvaluator.Evaluate(function.UtilityInfo);
                ExecutionContext.Instance.Cache[function] = utilityResult;
                ExecutionContext.Instance.LastResult = utilityResult;
                return utilityResult;
            }
            else if (function.FunctionType == FunctionTypes.Lookup && ((object[,])function.LookupValues != null))
            {
                //Local db tie into static data, no need to query
                return null;
            }

            // A multi-company sum query is tried first. Only if the source declines is a single
            // company opened and the query run against it.
            var source = ExecutionContext.Instance.OpenDataSource(dataSourceName ?? function.DataSourceName);
            if (!source.TryExecuteMultiCompanySumQuery(company ?? function.CompanyName, function.QueryInfo, out var result))
            {
                //Single company
                source.OpenCompany(company ?? function.CompanyName);
                result = source.ExecuteQuery(function.QueryInfo);
            }

            if (function.FunctionType == FunctionTypes.DataQuery)
            {
                if (function.QueryInfo.QueryType == QueryTypes.Values || function.QueryInfo.QueryType == QueryTypes.FieldLookup)
                {
                    // Option-field values from local data sources are mapped to option names by
                    // UpdateOptionName.
                    if (source.Info.IsLocalDatasource)
                    {
                        result = UpdateOptionName(function, result, source);
                    }
                }
            }

            // An error returned as a value rather than thrown is cached as null and returned as
            // its eErrorType.
            if (result is ExcelErrorValueException err)
            {
                ExecutionContext.Instance.LastResult = null;
                ExecutionContext.Instance.Cache[function] = null;
                return err.ErrorValue.Type;
            }
            else if (function.FunctionType == FunctionTypes.Binary && !isShowQuery)
            {
                // Outside show-query mode, binary results become text using the data source's
                // BinaryTextEncoding. A result that is not a byte array becomes an empty string.
                result = result is byte[] data ? source.Info.BinaryTextEncoding.GetString(data) : string.Empty;
            }
            else if (function.FunctionType == FunctionTypes.Binary && !isShowQuery)
            {
                result = result is byte[] ? result : null;
            }

            ExecutionContext.Instance.LastResult = result;
            ExecutionContext.Instance.Cache[function] = result;

            return result;
        }

        /// <summary>
        /// Logs the exception and records its type name and whether it is a BelroTiaException. When
        /// the formula cell can be located, writes a message into it. A BelroTiaException supplies
        /// that message through GetJetErrorMessage, and other exceptions supply their Message.
        /// </summary>
        protected void WriteError(ParsingContext parsingContext, Exception ex)
        {
            using var activity = LogBuilder.BeginMethod(LogLevel.All, nameof(FunctionBase), nameof(WriteError));
            var reportsEx = ex as BelroTiaException;
            ExecutionContext.Instance.TelemetryManager.RecordException(ex.GetType().FullName, ExecutionContext.Instance.TelemetryManager.RunId, reportsEx != null);
            LogBuilder.WriteException(ex);
            FormulaCellAddress address = parsingContext.CurrentCell;
            if (!string.IsNullOrEmpty(address.Address))
            {
                var formulaAddress = new FormulaRangeAddress(parsingContext, address.Address);
                object provider = EPPlusUtility.GetProperty(parsingContext.GetType(), parsingContext, "ExcelDataProvider");
                IRangeInfo current = (IRangeInfo)EPPlusUtility.InvokeMethod(provider.GetType(), provider, "GetRange", new object[] { formulaAddress.WorksheetName, formulaAddress.FromRow, formulaAddress.FromCol, formulaAddress.ToRow, formulaAddress.FromCol },
                                                    new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) });
                // An address with a non-positive row or column has no cell to write into.
                if (formulaAddress.FromRow < 1 || formulaAddress.FromCol < 1)
                {
                    return;
                }
                ExcelRange rangeAddress = current.Worksheet.Cells[formulaAddress.FromRow, formulaAddress.FromCol];
                var again = reportsEx?.GetJetErrorMessage() ?? ex.Message;
                rangeAddress.WriteError(again);
            }
        }

        /// <summary>
        /// Picks the first requested field that the schema describes as a NavFieldInfo of type
        /// NavOptionFieldType. For local data sources it returns GetEnumOption applied to the
        /// result's string form. With no such field, the result is returned unchanged.
        /// </summary>
        private object UpdateOptionName(JetFunction function, object result, IJetDataSource dataSource)
        {
            string tableName = function.QueryInfo.Key != null ?
                function.QueryInfo.Key.Table : function.QueryInfo.Table;

            var table = dataSource.Schema.Tables[tableName];
            // Schema fields that are not NavFieldInfo become null through the as cast and are
            // filtered out here.
            var optionFields = function.QueryInfo.Fields.Select(navField => table.Fields[navField] as NavFieldInfo).Where(field => (field != null && (int)field.Type == NavOptionFieldType));
            var optionField = optionFields.FirstOrDefault();

            if (dataSource.Info.IsLocalDatasource)
            {
                if (optionField == null) return result;
                return optionField.GetEnumOption(result.ToString());
            }

            return result;
        }

        /// <summary>
        /// Precedence is the explicit name, then the function's DataSourceName, then the
        /// ExecutionContext default. Null and empty strings count as missing.
        /// </summary>
        private string GetDataSourceName(JetFunction function, string dataSourceName = null)
        {
            if (string.IsNullOrEmpty(dataSourceName))
            {
                if (string.IsNullOrEmpty(function.DataSourceName))
                {
                    return ExecutionContext.Instance.DefaultDataSourceName;
                }
                return function.DataSourceName;
            }
            return dataSourceName;
        }

        /// <summary>
        /// Records the formula cell as (row, column) under its worksheet name in JetFunctions,
        /// creating the set on first use. The HashSet keeps repeated evaluations of one cell to a
        /// single entry. Cells without a positive row and column are skipped.
        /// </summary>
        private void CacheJetFunction(ParsingContext context)
        {
            FormulaCellAddress address = context.CurrentCell;

            if (!string.IsNullOrEmpty(address.Address))
            {
                FormulaRangeAddress rangeAddress = new FormulaRangeAddress(context, address.Address);
                if (rangeAddress.FromRow > 0 && rangeAddress.FromCol > 0)
                {
                    if (!ExecutionContext.Instance.JetFunctions.ContainsKey(rangeAddress.WorksheetName))
                    {
                        ExecutionContext.Instance.JetFunctions.Add(rangeAddress.WorksheetName, new HashSet<Tuple<int, int>>());
                    }

                    ExecutionContext.Instance.JetFunctions[rangeAddress.WorksheetName].Add(new Tuple<int, int>(rangeAddress.FromRow, rangeAddress.FromCol));
                }
            }
        }
    }
}
