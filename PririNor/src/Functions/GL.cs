/*
 * Implements a worksheet formula function that fetches ledger or budget figures. CreateGLFunction
 * turns the converted arguments into a budget, NAV/Business Central or GP query object, chosen
 * from the first argument and the resolved data source. ExecuteJetFunction first looks for a
 * result in the shared ExecutionContext cache. If none is found, it runs the query against the
 * matching data source and stores the result in that cache. It then prefetches, records LastResult
 * and turns the value into a formula result, spilling multi-element arrays as a dynamic array.
 */
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Engine;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExcelUtilities;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PririNor.Functions
{
    /// <summary>
    /// The GL (general ledger) function is a shortcut function that retrieves ledger or budget data with only a few parameters.
    /// </summary>
    internal class GL : FunctionBase
    {
        public const string GLFormat = @"[{0}]!GL";

        /// <inheritdoc />
        protected override CompileResult ExecuteJetFunction(IList<FunctionArgument> arguments, ParsingContext context)
        {
            // Index 22 is the highest argument position that CreateGLFunction reads, so any count
            // above 23 gives a #VALUE! error instead of a query.
            if (arguments.Count() > 23)
                return new CompileResult(eErrorType.Value);

            var functionContext = new FunctionContext(-1, context, arguments);
            object[] args = ConvertArguments(arguments, functionContext.Worksheet, true, false);
            JetFunction function = CreateGLFunction(args);

            // The shared cache is keyed by the function object, and a null result counts as a
            // miss, so a cached null is queried again.
            object result = GetCachedResult(function);
            if (result == null)
            {
                if (function is BudgetGLFunction budgetFunction)
                {
                    // A budget function with no budget data source configured gives #VALUE! rather
                    // than throwing.
                    if (ExecutionContext.Instance.BudgetDataSource == null)
                        return new CompileResult(eErrorType.Value);

                    result = ExecutionContext.Instance.BudgetDataSource.ExecuteQuery(budgetFunction.BudgetQueryInfo).Data;
                }
                else
                {
                    // When the function names no data source, the context's default data source is
                    // used.
                    string dataSourceName = string.IsNullOrEmpty(function.DataSourceName) ? ExecutionContext.Instance.DefaultDataSourceName : function.DataSourceName;
                    IJetDataSource dataSource = ExecutionContext.Instance.OpenDataSource(dataSourceName);

                    // A multi-company sum is tried first. Only when that returns false is the
                    // single company opened, and it must be opened before ExecuteQuery runs the
                    // query against it.
                    if (!dataSource.TryExecuteMultiCompanySumQuery(function.CompanyName, function.QueryInfo, out result))
                    {
                        dataSource.OpenCompany(function.CompanyName);
                        result = dataSource.ExecuteQuery(function.QueryInfo);
                    }
                }

                // The result is stored under this function, so a later evaluation that resolves to
                // an equal function skips the query.
                ExecutionContext.Instance.Cache[function] = result;
            }

            ReportEngine.PrefetchFunctionQuery(function, context);

            ExecutionContext.Instance.LastResult = result;

            // An empty array skips this block and goes to the final Create call unchanged.
            if (result is object[] arrayResult && arrayResult.Length != 0)
            {
                if (arrayResult.Length == 1)
                {
                    result = arrayResult[0];
                }
                else
                {
                    // The spill data type comes from the first element alone. For {10, "a", 20},
                    // the type that the factory gives 10 is applied to the whole array.
                    DataType dataType = ((CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { arrayResult[0] }, new[] { typeof(object) })).DataType;

                    return CreateDynamicArrayResult(arrayResult, dataType);
                }
            }

            return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { result }, new[] { typeof(object) });
        }

        private JetFunction CreateGLFunction(object[] args)
        {
            // With no arguments the first argument is treated as empty, which never selects the
            // budget path.
            string firstArg = (args.Length != 0) ? args[0].ExtractString().Unquote() : string.Empty;
            if (firstArg.AreEqual("{0}Budget", "Jet"))
                return new BudgetGLFunction(args);

            // The data source name is taken from argument 22 and, if that is empty, from argument
            // 12. Example: with position 22 blank and position 12 holding "Sales", "Sales" is
            // used.
            string dataSourceName = JetFunction.GetArgString(22, args);
            if (string.IsNullOrEmpty(dataSourceName))
                dataSourceName = JetFunction.GetArgString(12, args);

            // An empty name, or a name not registered in DataSources, falls back to the default
            // data source's info.
            DataSourceInfo funcDataSourceInfo = !(string.IsNullOrEmpty(dataSourceName) || !ExecutionContext.Instance.DataSources.ContainsKey(dataSourceName)) ? ExecutionContext.Instance.DataSources[dataSourceName] : ExecutionContext.Instance.DataSources[ExecutionContext.Instance.DefaultDataSourceName];

            if (funcDataSourceInfo.IsNavDataSource || funcDataSourceInfo.IsBusinessCentralDataSource)
                return new NavGLFunction(args);

            if (funcDataSourceInfo.IsGpDataSource)
                return new GpGLFunction(args);

            // A data source that has neither the NAV/Business Central flag nor the GP flag is
            // rejected with an exception.
            throw new BelroTiaException(string.Format(StringResources.GLNotSupportedMessage, StringResources.UniversalCaption));
        }
    }
}
