/*
 * Evaluates the NL worksheet function, which returns values, lookups, tables, filters and pictures
 * from a data source. It reads the raw "what" argument and sends some keywords straight to NP.
 * Filter arguments starting with "||" are expanded, either into arrays of values or into a
 * sub-query string when CanUseSubQuery allows it. The arguments are then wrapped in an NLFunction,
 * and formula-like arguments are recorded against the sheet. The query result comes from the
 * shared cache or a fresh query, and is then shaped by function type. Lookup and table results are
 * stored on the function for later matching, and picture bytes are recorded for the calling cell.
 * The sub-query check compares data source and company, and for NAV/Business Central sources it
 * also checks the table and field classes.
 */
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Engine;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PririNor.Functions
{
    /// <summary>
    /// The NL function retrieves values, lookups, tables, filters and pictures from a data source.
    /// </summary>
    internal class NL : FunctionBase
    {
        public const string NLFormat = @"[{0}]!NL";

        /// <summary>
        /// The NP handler is created on first use and reused for every later delegation from this
        /// NL instance.
        /// </summary>
        private NP myNP;
        private NP NP
        {
            get => myNP ?? (myNP = new NP());
        }

        /// <summary>
        /// This is the set of "what" keywords that are handled entirely by NP.
        /// </summary>
        private readonly JetFunctionKeywordCollection NPFunctionWhatArguments = new NPFunctionInfo().WhatArguments;

        /// <inheritdoc />
        protected override CompileResult ExecuteJetFunction(IList<FunctionArgument> arguments, ParsingContext context)
        {
            FunctionContext functionContext = new FunctionContext(-1, context, arguments);
            // The raw values are captured before conversion because the "what" value and the
            // filter decision are computed from the unconverted arguments.
            object[] sourceArguments = arguments.Select(a => a.Value).ToArray();
            string whatArgument = JetFunction.GetWhatValue(sourceArguments);
            bool filterArgsShouldBeEvaluated = JetFunction.ShouldEvaluateFilterArgs(whatArgument, sourceArguments);

            object[] args = ConvertArguments(arguments, functionContext.Worksheet, false, true);

            if (NPFunctionWhatArguments.Contains(whatArgument))
            {
                // Delegation returns NP's result directly, skipping filter evaluation, caching and
                // prefetching here.
                return NP.Execute(arguments, context);
            }
            else if (whatArgument.AreEqual("Picture") && args.Length > 1 && string.IsNullOrEmpty(args[1].ExtractString()))
            {
                // A Picture request with an empty second argument is rejected with an exception.
                throw new BelroTiaException(string.Format(StringResources.NimbusLocalNlPictureNotSupportedMessageV1, "Jet Hub"));
            }

            if (filterArgsShouldBeEvaluated)
            {
                // Filters are expanded before the NLFunction below is built, so its query info
                // sees the evaluated values.
                args = EvaluateFilterArgs(args, functionContext.Worksheet);
            }

            NLFunction function = new NLFunction(args);
            MapCalcFormulas(args, functionContext.Worksheet);

            // A QueryString result type marks a filter-style call, which changes how the result is
            // shaped below.
            bool resultIsFilter = function.QueryInfo.ResultType == ResultTypes.QueryString;
            // Outside a lookup pass, a Lookup function returns the text "Lookup" without running
            // any query.
            if (!ExecutionContext.Instance.PerformingLookup
                && function.FunctionType == FunctionTypes.Lookup)
            {
                return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { "Lookup" }, new[] { typeof(object) });
            }

            // A cached null is treated as a miss and queried again.
            object result = GetCachedResult(function) ?? ExecuteQuery(function, resultIsFilter);

            // Prefetch runs on cache hits as well as fresh queries.
            ReportEngine.PrefetchFunctionQuery(function, context);

            // An error result is passed through as the formula result before any type-specific
            // handling.
            if (result is eErrorType)
            {
                return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { result }, new[] { typeof(object) });
            }

            if (resultIsFilter)
            {
                // A Drop filter returns an empty string at once. The Table, Picture and Lookup
                // filter branches only clear LastResult and then fall through to the checks
                // further down.
                if (function.FunctionType == FunctionTypes.Drop)
                {
                    ExecutionContext.Instance.LastResult = string.Empty;
                    return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { string.Empty }, new[] { typeof(object) });
                }
                else if (function.FunctionType == FunctionTypes.Table)
                {
                    ExecutionContext.Instance.LastResult = null;
                }
                else if (function.FunctionType == FunctionTypes.Picture)
                {
                    ExecutionContext.Instance.LastResult = null;
                }
                else if (function.FunctionType == FunctionTypes.Lookup)
                {
                    ExecutionContext.Instance.LastResult = null;
                }
            }
            else
            {
                if (function.FunctionType == FunctionTypes.Table)
                {
                    // A non-filter Table result is stored as lookup values, and the cell shows the
                    // text "Table".
                    SetTableFunctionLookupValues(function, result);
                    return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { "Table" }, new[] { typeof(object) });
                }
                else if (result is IEnumerable<object> collResult)
                {
                    // From a collection result only the first element is shown, and an empty
                    // collection or a null first element gives an empty string.
                    object resultValue = collResult.FirstOrDefault() ?? string.Empty;
                    return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { resultValue }, new[] { typeof(object) });
                }
            }

            if (function.FunctionType == FunctionTypes.Picture)
            {
                // A result that is not a byte array is recorded with null bytes.
                AddPictureInfo(functionContext, args, result as byte[]);
                return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { string.Empty }, new[] { typeof(object) });
            }

            if (function.FunctionType == FunctionTypes.Lookup)
            {
                // A non-null result that is not a 2-D array leaves LookupValues null.
                if (result != null)
                    function.LookupValues = result as object[,];

                return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { "Lookup" }, new[] { typeof(object) });
            }

            return (CompileResult)EPPlusUtility.InvokeMethod(ResultFactory, null, "Create", new object[] { result }, new[] { typeof(object) });
        }


        private object[] EvaluateFilterArgs(object[] args, ExcelWorksheet worksheet)
        {
            // This provisional function, built from the unevaluated arguments, is used only so
            // that CanUseSubQuery can check the function type.
            NLFunction function = new NLFunction(args);

            for (int i = 0; i < args.Length; i++)
            {
                // Every argument is visited, but only "||"-prefixed strings are evaluated.
                bool wasEvalauted = EvaluateFilterArg(args, i, worksheet, function, out bool useSubQuery);
                if (wasEvalauted)
                {
                    // A filter that evaluates to null or an empty string becomes an empty array,
                    // meaning no filter values.
                    if (args[i] == null || string.IsNullOrEmpty(args[i].ToString()))
                    {
                        args[i] = new object[0];
                        continue;
                    }
                }

                // A scalar value from a normal evaluation is wrapped into a one-element array.
                // Sub-query results stay as their "||"-prefixed string.
                if (wasEvalauted && !(args[i] is Array) && !useSubQuery)
                {
                    args[i] = new object[] { args[i] };
                }
            }

            return args;
        }

        private bool EvaluateFilterArg(object[] arguments, int filterIndex, ExcelWorksheet worksheet, NLFunction function, out bool useSubQuery)
        {
            useSubQuery = false;

            // Only string arguments that begin with "||" count as filter expressions.
            if (!(arguments[filterIndex] is string stringArg && stringArg.StartsWith("||")))
                return false;

            // break apart the filter's arguments 
            object[] filterArgs = stringArg.Split(",", "\"", true, false).ToArray();
            // The argument just before the filter is passed as the field it filters. For the
            // filter at index 0 this is -1, which skips the field check.
            useSubQuery = CanUseSubQuery(arguments, filterArgs, function, filterIndex - 1);
            // The "||" prefix and the quotes are stripped from the first part to get the filter
            // type, so "||\"Filter\"" becomes Filter.
            filterArgs[0] = ((string)filterArgs[0]).Substring("||".Length).Unquote("\"");

            string filterType = (string)filterArgs[0];
            // Only the plain "Filter" type may become a sub-query.
            useSubQuery = useSubQuery && filterType == "Filter";

            if (useSubQuery)
            {
                // convert list arguments into object[]
                bool previousArgIsKey = false;
                for (int i = 1; i < filterArgs.Length; i++)
                {
                    string filterArg = (string)filterArgs[i];
                    // A brace list that directly follows a "Key=" part is split into an array. For
                    // example, {A,B} after Key= becomes an array of "A" and "B".
                    if (previousArgIsKey && filterArg.StartsWith("{") && filterArg.EndsWith("}"))
                        filterArgs[i] = filterArg.Trim('{', '}').Split(",", "\"", true, false).ToArray();

                    previousArgIsKey = filterArg.AreEqual("Key=");
                }

                // The remaining parts are rebuilt as an NL("SubQuery", ...) formula and calculated
                // on the worksheet.
                string subQuery = "NL(\"SubQuery\"," + filterArgs.Skip(1).Join(",", "\"") + ")";
                arguments[filterIndex] = EPPlusUtility.CalculateUtil(worksheet, subQuery);
            }
            else
            {
                // Otherwise the whole "||" string is evaluated by BarBar.Evaluate against the
                // worksheet.
                arguments[filterIndex] = BarBar.Evaluate(stringArg, worksheet);
            }

            // An Excel error from either evaluation aborts the function with an exception.
            if (arguments[filterIndex] is ExcelErrorValue)
                throw new BelroTiaException();

            if (useSubQuery)
                arguments[filterIndex] = "||" + (arguments[filterIndex]?.ToString());

            return true;
        }


        private bool CanUseSubQuery(object[] args1, object[] args2, NLFunction function1, int filterFieldIndex)
        {
            // check data sources
            string dataSource1 = JetFunction.GetDataSource(args1).Unquote();
            string dataSource2 = JetFunction.GetDataSource(args2).Unquote();

            // Unknown data source names resolve to the default data source through
            // GetFunctionDataSourceInfo.
            DataSourceInfo dataSource1Info = GetFunctionDataSourceInfo(dataSource1);
            DataSourceInfo dataSource2Info = GetFunctionDataSourceInfo(dataSource2);

            // check companies
            string company1 = JetFunction.GetCompany(args1).Unquote();
            string company2 = JetFunction.GetCompany(args2).Unquote();

            // Only DataQuery functions may receive sub-query filters.
            if (function1.FunctionType != FunctionTypes.DataQuery)
                return false;

            if (!dataSource1Info.Name.IsEquivalentTo(dataSource2Info.Name))
                return false;

            if (!dataSource1Info.SupportsSubQueries)
                return false;

            // Empty company names are replaced by the data source's default before the companies
            // are compared, so a blank name and the default company count as a match.
            if (dataSource1Info.SupportsCompanies)
            {
                if (string.IsNullOrEmpty(company1))
                    company1 = (string)dataSource1Info.DefaultCompany;

                if (string.IsNullOrEmpty(company2))
                    company2 = (string)dataSource1Info.DefaultCompany;

                if (!company1.IsEquivalentTo(company2))
                    return false;
            }

            // make sure the fields are part of a the same data source table/view/etc
            if (dataSource1Info.IsNavDataSource || dataSource1Info.IsBusinessCentralDataSource)
            {
                // This opens the data source and switches its company as a side effect of the
                // check.
                NavDataSource dataSource = ExecutionContext.Instance.OpenDataSource(dataSource1Info.Name) as NavDataSource;
                dataSource.OpenCompany(company1);

                if (!CanUseSubQueryNavPrimaryFunction(args1, filterFieldIndex, dataSource, out NavTableInfo table1))
                    return false;

                if (!CanUseSubQueryNavFilter(args2, dataSource, out NavTableInfo table2))
                    return false;

                // If exactly one of the two tables is virtual, no sub-query is used.
                if (table1.IsVirtual ^ table2.IsVirtual)
                    return false;
            }

            return true;
        }


        private bool CanUseSubQueryNavFilter(object[] args, NavDataSource dataSource, out NavTableInfo table)
        {
            // Argument 1 is the table name, and a table not found in the schema prevents a
            // sub-query.
            string tableName = Convert.ToString(args[1]);
            if (!dataSource.NavSchema.Tables.TryGetSchemaObject(tableName, out table))
                return false;

            // A field argument at position 2 that starts with "=" prevents a sub-query.
            if (args.Length > 2 && Convert.ToString(args[2]).StartsWith("="))
                return false;


            // special filter types
            if (args.Length != 0)
            {
                string filterType = Convert.ToString(args[0]);
                // A "||" filter whose type is not Filter prevents a sub-query.
                if (filterType.StartsWith("||") && !filterType.Substring("||".Length).Unquote("\"").StartsWith("Filter"))
                    return false;
            }

            // Filter fields are scanned from position 3 up to the first "Link=" argument.
            for (int filterIndex = 3; filterIndex < args.Length; filterIndex++)
            {
                string filterArgument = Convert.ToString(args[filterIndex]);

                // no linked filters
                if (filterArgument.AreEqual("Link="))
                    break;

                if (filterArgument.StartsWith("="))
                    return false;

                // A FlowField whose calc formula has any table filter whose value is itself a
                // filter prevents a sub-query.
                if (table.NavFields.TryGetSchemaObject(filterArgument, out NavFieldInfo field)
                    && field.Class == NavFieldClass.FlowField
                    && field.CalcFormula?.CalcFormula?.TableFilters?.Any(filter => filter.ValueIsFilter) == true)
                {
                    // no flowfields containing linked filters
                    return false;
                }
            }

            return true;
        }


        private DataSourceInfo GetFunctionDataSourceInfo(string dataSourceName)
        {
            // A name not registered in DataSources gives the default data source's info.
            if (!ExecutionContext.Instance.DataSources.TryGetValue(dataSourceName, out DataSourceInfo info))
                return ExecutionContext.Instance.DataSources[ExecutionContext.Instance.DefaultDataSourceName];

            return info;
        }


        private bool CanUseSubQueryNavPrimaryFunction(object[] args, int filterFieldIndex, NavDataSource dataSource, out NavTableInfo table)
        {
            string tableName = Convert.ToString(args[1]);

            if (!dataSource.NavSchema.Tables.TryGetSchemaObject(tableName, out table))
                return false;

            // A negative index, meaning the filter sits at position 0, skips the field check.
            if (filterFieldIndex >= 0)
            {
                string filterFieldName = Convert.ToString(args[filterFieldIndex]);

                if (!string.IsNullOrEmpty(filterFieldName))
                {
                    // A leading "+" or "-" is dropped before the name is looked up, so "-Amount"
                    // is checked as Amount.
                    filterFieldName = filterFieldName.StartsWith("+") || filterFieldName.StartsWith("-")
                        ? filterFieldName.Substring(1)
                        : filterFieldName;

                    if (filterFieldName.StartsWith("="))
                        return false;

                    var field = table.NavFields[filterFieldName];
                    // FlowField and FlowFilter fields cannot be the filtered field of a sub-query.
                    if (field.Class == NavFieldClass.FlowField || field.Class == NavFieldClass.FlowFilter)
                        return false;
                }
            }

            return true;
        }


        private void AddPictureInfo(FunctionContext functionContext, object[] nlFunctionArgs, byte[] imageBytes)
        {
            // Picture info is recorded only once expansion is complete.
            if (ExecutionContext.Instance.ExpansionComplete)
            {
                // Entries are keyed by sheet name, row and column, and the first entry for a cell
                // is kept.
                var key = new Tuple<string, int, int>(functionContext.Worksheet.Name, functionContext.Row, functionContext.Column);
                var pictureInfo = GetPictureInfo(nlFunctionArgs, imageBytes);

                if (!ExecutionContext.Instance.PictureResults.ContainsKey(key))
                    ExecutionContext.Instance.PictureResults.Add(key, pictureInfo);
            }
        }

        private PictureInfo GetPictureInfo(object[] nlFunctionArgs, byte[] imageBytes)
        {
            // Both sizes stay -1 when their keyword is missing or is the last argument. A keyword
            // followed by text that cannot be parsed sets the size to 0, because TryParse sets its
            // output to 0 on failure.
            int height = -1;
            int width = -1;

            // The loop stops one short of the end so that the value after a keyword always exists.
            // A repeated keyword lets its later value win.
            for (int i = 0; i < nlFunctionArgs.Length - 1; i++)
            {
                object arg = nlFunctionArgs[i];
                if (arg.ExtractString().AreEqual("Height="))
                    int.TryParse(nlFunctionArgs[i + 1]?.ToString(), out height);

                if (arg.ExtractString().AreEqual("Width="))
                    int.TryParse(nlFunctionArgs[i + 1]?.ToString(), out width);
            }

            return new PictureInfo { Bytes = imageBytes, Height = height, Width = width };
        }

        private void MapCalcFormulas(object[] arguments, ExcelWorksheet worksheet)
        {
            foreach (var arg in arguments)
            {
                // Collection arguments are flattened one level, and each item is checked on its
                // own.
                if (arg is IEnumerable<object> argCollection)
                {
                    foreach (object item in argCollection)
                    {
                        AddCalcFormulaMapping(item.ExtractString(), worksheet);
                    }
                }
                else
                {
                    AddCalcFormulaMapping(arg.ExtractString(), worksheet);
                }
            }
        }

        private void AddCalcFormulaMapping(string argumentString, ExcelWorksheet worksheet)
        {
            // A "+=" or "-=" prefix loses its sign, so "+=X" is registered as "=X".
            bool arithmeticFlag = argumentString.StartsWith("+=") || argumentString.StartsWith("-=");
            argumentString = arithmeticFlag ? argumentString.Substring(1) : argumentString;

            if (argumentString.StartsWith("="))
            {
                // Each "="-string is mapped to the current worksheet, and a later sheet with the
                // same string replaces the earlier one.
                ExecutionContext.Instance.CalcFormulaSheets[argumentString] = worksheet;
            }
        }


        private void SetTableFunctionLookupValues(NLFunction function, object result)
        {
            var lookupValues = result as object[,];

            // Duplicate columns are added only when some field maps to more than one output
            // column.
            if (function.LookupFieldIndices.Any(fi => fi.Value.Count > 1))
                lookupValues = GetDataWithDuplicateFields(function, lookupValues);

            function.LookupValues = lookupValues;

            if (((object[,])function.LookupValues).GetLength(0) == 0)
            {
                // add an empty first row, to avoid excel issues where
                // the first row of F.MATCH results are being used
                object[,] lookupValuesWithPlaceHolder = new object[1, ((object[,])function.LookupValues).GetLength(1)];
                function.LookupValues = lookupValuesWithPlaceHolder;
                ExecutionContext.Instance.LastResult = (object[,])function.LookupValues;
            }

            // Column types are set only when there is at least one column.
            if (((object[,])function.LookupValues).GetLength(1) > 0)
                SetColumnTypes(function);
        }


        /// <summary>
        /// Handles queries with filters for table columns (like {Report,Report,0,Results 1,*1}). If the output
        /// table contains columns that match more than one filter, duplicate output columns are added to the
        /// lookup results to make them accessible via the MATCH function.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private object[,] GetDataWithDuplicateFields(NLFunction function, object[,] data)
        {
            var dataWithDuplicates = new List<List<object>>();
            ((object[][])data.ToJaggedArray())
                .ForEach(r =>
                {
                    // Example: a field at original column 1 with output indices [1,3] turns row
                    // [x,a,y] into [x,a,y,a]. The first index is the original column, and each
                    // later index gets a copy inserted.
                    var row = r.ToList();
                    foreach (var duplicates in function.LookupFieldIndices)
                    {
                        // get the original field
                        int fieldIndex = function.QueryInfo.Fields.IndexOf(duplicates.Key);

                        foreach (int index in duplicates.Value.Skip(1))
                        {
                            row.Insert(index, row[fieldIndex]);
                        }
                    }

                    dataWithDuplicates.Add(row);
                });

            return dataWithDuplicates.Select(d => d.ToArray()).ToArray().ToRectangularArray();
        }


        /// <summary>
        /// Determines the field types for a column / row-based lookup (row / col) and sets the function's
        /// <see cref="JetFunction.TableColumnTypes"/>.
        /// </summary>
        private void SetColumnTypes(NLFunction function)
        {
            // The types array has one slot per lookup column.
            function.TableColumnTypes = new NumberFormats[((object[,])function.LookupValues).GetLength(1)];

            // The company is opened before the schema is read, but only for data sources that
            // support companies.
            IJetDataSource dataSource = ExecutionContext.Instance.OpenDataSource(function.DataSourceName);

            if (dataSource.Info.SupportsCompanies)
                dataSource.OpenCompany(function.CompanyName);

            foreach (var fieldIndex in function.LookupFieldIndices)
            {
                var queryField = fieldIndex.Key;
                var field = dataSource.Schema.GetQueryField(function.QueryInfo, queryField);

                foreach (int index in fieldIndex.Value)
                {
                    // Each mapped column defaults to Text, and the default is replaced by the
                    // schema's number format when the query field is found.
                    function.TableColumnTypes[index] = NumberFormats.Text;

                    if (field != null)
                    {
                        function.TableColumnTypes[index] = dataSource.Schema.GetFieldNumberFormat(field);
                    }
                }
            }
        }
    }
}
