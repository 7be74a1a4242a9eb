/*
 * Builds the text of an Excel formula that calls NP with "Drop" as its first argument, using the
 * workbook's local list separator, braces and column separator. Build validates the combination of
 * action, result type, fields and headers, then appends the action, table, a field array or single
 * field, an optional Headers= pair, IncludeDuplicates=True for Table, and DataSource= and Company=
 * pairs only when they differ from the defaults. The field and header helpers return strings that
 * Build appends, while the remaining helpers write straight into the shared builder. The separator
 * before the field part is written only when something follows it.
 */
namespace Telrirex.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Telrirex.Functions;
    using GartaDex;

    internal class DropStringBuilder
    {
        /// <summary>
        /// Example with "," as the list and column separators: Rows, Records, table "Customer",
        /// fields No. and Name, no headers, default data source and company gives
        /// =NP("Drop","Rows","Customer",{"No.","Name"}).
        /// </summary>
        public static string Build(
            ActionTypes actionType,
            DropResultTypes dropResultType,
            string tableId,
            string[] fields,
            string dataSource,
            string company,
            IEnumerable<string> headers = null)
        {
            var functionBuilder = new StringBuilder("=NP(\"Drop\"");

            var literals = ExcelContext.Instance.FunctionLiterals;

            var defaultDataSourceInfo = JetDataSourceSettings.DataSources.Default;
            // Both flags compare against the current default data source; AddCompanyFilter
            // resolves the named source, or the default when no name is given.
            var needDataSource = AddDataSourceFilter(dataSource);
            var needCompany = AddCompanyFilter(company, dataSource);

            // Always written, because the action and table always follow.
            functionBuilder.Append(literals.ListSeparatorLocal);

            // Validation that can be handled by the formula string builder
            ValidateArguments(actionType, dropResultType, tableId, fields, headers);

            // By this point ValidateArguments has thrown ArgumentException for any bad
            // combination, so no partial formula is returned.
            functionBuilder.Append(actionType.ToString().Quote());
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append(tableId.Quote());

            var fieldStr = BuildFieldString(fields,
                                            dropResultType,
                                            literals.LeftBraceLocal,
                                            literals.RightBraceLocal,
                                            literals.ColumnSeparatorLocal);

            // The headers text begins with its own list separator, so it can follow the field text
            // directly.
            var headersStr = AppendHeaders(functionBuilder, headers, fields, literals);

            // When nothing follows the table, no trailing separator is added; for Table with no
            // fields this separator plus the one in AppendIncludeDuplicates leaves an empty field
            // argument, as in "Table","Customer",,"IncludeDuplicates=","True".
            if (fieldStr.Length > 0 || headersStr.Length > 0 || actionType == ActionTypes.Table || needDataSource || needCompany)
            {
                functionBuilder.Append(literals.ListSeparatorLocal);
            }

            functionBuilder.Append(fieldStr);
            functionBuilder.Append(headersStr);

            // Table always gets IncludeDuplicates set to True.
            if (actionType == ActionTypes.Table)
            {
                AppendIncludeDuplicates(functionBuilder, true, literals);
            }

            if (needDataSource)
            {
                AppendDataSource(functionBuilder, dataSource, literals);
            }

            if (needCompany)
            {
                AppendCompany(functionBuilder, company, literals);
            }

            functionBuilder.Append(")");

            return functionBuilder.ToString();
        }

        /// <summary>
        /// The table id is required for every action; all other rules depend on the action type and
        /// result type.
        /// </summary>
        private static void ValidateArguments(ActionTypes actionType, DropResultTypes dropResultType, string tableId, string[] fields, IEnumerable<string> headers)
        {
            if (string.IsNullOrEmpty(tableId))
            {
                throw new ArgumentException("Table cannot be null or empty.", nameof(tableId));
            }

            // Cannot have more than 1 field when ActionType is 
            // CountUnique or Sum
            if (actionType == ActionTypes.Sheets || actionType == ActionTypes.CountUnique || actionType == ActionTypes.Sum)
            {
                // Only null is rejected here; an empty array passes this check.
                if (fields == null)
                {
                    throw new ArgumentException("Field cannot be null or empty with an ActionType of Sheets, CountUnique, or Sum.", nameof(fields));
                }

                if (fields.Length > 1)
                {
                    throw new ArgumentException("Cannot have multiple fields with an ActionType of Sheets, CountUnique, or Sum.", nameof(fields));
                }

                if (headers != null && headers.Count() > 1)
                {
                    throw new ArgumentException("Cannot have multiple headers with an ActionType of Sheets, CountUnique, or Sum.", nameof(headers));
                }

                if (dropResultType == DropResultTypes.Records)
                {
                    throw new ArgumentException("Records cannot be returned when used with Sheets, CountUnique, or Sum", nameof(dropResultType));
                }
            }

            // Cannot have fields with ActionType Count
            if (actionType == ActionTypes.Count)
            {
                // Count takes no fields at all, not even an empty array.
                if (fields != null)
                {
                    throw new ArgumentException("Cannot count fields.", nameof(fields));
                }

                if (dropResultType == DropResultTypes.Values)
                {
                    throw new ArgumentException("dropResultType cannot be 'Records' when used with Count.", nameof(dropResultType));
                }
            }

            // Can only have 1 field with ActionType First
            if (actionType == ActionTypes.First)
            {
                // For First a field is optional, and the header limit is checked only when fields
                // are given.
                if (fields != null)
                {
                    if (fields.Length > 1)
                    {
                        throw new ArgumentException("Cannot have multiple fields with an ActionType of First", nameof(fields));
                    }

                    if (headers != null && headers.Count() > 1)
                    {
                        throw new ArgumentException("Only 1 header is allowed for an ActionType of First.", nameof(headers));
                    }
                }
            }

            // ActionType Rows or Columns
            if (actionType == ActionTypes.Rows || actionType == ActionTypes.Columns)
            {
                // Can only have 1 field with DropResultType Values
                if (dropResultType == DropResultTypes.Values)
                {
                    // Values with Rows or Columns needs exactly one field; for example, two fields
                    // or none throws.
                    if (fields == null || fields != null && fields.Length != 1)
                    {
                        throw new ArgumentException("dropResultType cannot be 'Values' when no fields or more than one field is specified.", nameof(dropResultType));
                    }
                }

                // Cannot have more than 1 header with DropResultType Values
                if (dropResultType == DropResultTypes.Values && headers != null && headers.Count() != 1)
                {
                    // An empty but non-null headers sequence also fails, since a count of 0 is not
                    // 1.
                    throw new ArgumentException("Cannot use more than 1 header when dropResultType is 'Values'.", nameof(headers));
                }
            }

            // Table with DropResultType Values
            if (actionType == ActionTypes.Table && dropResultType == DropResultTypes.Values)
            {
                // Table results must be Records.
                throw new ArgumentException("dropResultType cannot be 'Values' when used with an ActionType of Table.", nameof(dropResultType));
            }
        }

        /// <summary>
        /// Records gives a braced array of quoted names, for example {"No.","Name"}, and a single
        /// field still gets braces; Values gives one quoted name; null fields give an empty string.
        /// </summary>
        private static string BuildFieldString(string[] fields, DropResultTypes dropResultType, string leftBrace, string rightBrace, string columnSeparator)
        {
            // Field(s)
            // Only 1 field allowed when returning DropResultType Values
            var fieldBuilder = new StringBuilder();

            if (fields != null)
            {
                if (dropResultType == DropResultTypes.Records)
                {
                    fieldBuilder.Append(leftBrace);

                    for (var i = 0; i < fields.Length; ++i)
                    {
                        fieldBuilder.Append(fields[i].Quote());

                        // GetUpperBound(0) is the last index, so no separator follows the final
                        // field.
                        if (i < fields.GetUpperBound(0))
                        {
                            fieldBuilder.Append(columnSeparator);
                        }
                    }

                    fieldBuilder.Append(rightBrace);
                }
                else
                {
                    // Catches Values with several fields for action types that ValidateArguments
                    // lets through.
                    if (fields.Length > 1)
                    {
                        throw new ArgumentException("dropResultType cannot be 'Values' when multiple fields are specified.", nameof(fields));
                    }

                    fieldBuilder.Append(fields[0].Quote());
                }
            }

            return fieldBuilder.ToString();
        }

        /// <summary>
        /// Headers are written only when there are fields too; extra headers beyond the field count
        /// are dropped, and a single header is written without braces even when there are several
        /// fields.
        /// </summary>
        private static string AppendHeaders(StringBuilder functionBuilder, IEnumerable<string> headers, string[] fields, FunctionLiterals literals)
        {
            var headersBuilder = new StringBuilder();
            var headersCount = headers?.Count() ?? 0;
            var fieldCount = fields?.Length ?? 0;

            if (headersCount > 0 && fieldCount > 0)
            {
                headersBuilder.Append(literals.ListSeparatorLocal);
                headersBuilder.Append("\"Headers=\"");
                headersBuilder.Append(literals.ListSeparatorLocal);

                if (headersCount > 1)
                {
                    headersBuilder.Append(literals.LeftBraceLocal);

                    for (var i = 0; i < headersCount && i < fieldCount; ++i)
                    {
                        headersBuilder.Append(headers.ElementAt(i).Quote());

                        // Example: 3 headers and 2 fields give {"A","B"}, since the loop stops at
                        // index 1 and the separator is skipped after the last written header.
                        if (i < headersCount - 1 && i < fieldCount - 1)
                        {
                            headersBuilder.Append(literals.ColumnSeparatorLocal);
                        }
                    }

                    headersBuilder.Append(literals.RightBraceLocal);
                }
                else
                {
                    // Only 1 header available
                    headersBuilder.Append(headers.ElementAt(0).Quote());
                }
            }

            return headersBuilder.ToString();
        }

        /// <summary>
        /// includeDuplicates must be non-null because .Value is read; Build always passes true.
        /// </summary>
        private static void AppendIncludeDuplicates(
            StringBuilder functionBuilder,
            bool? includeDuplicates,
            FunctionLiterals literals)
        {
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append("IncludeDuplicates=".Quote());
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append(includeDuplicates.Value ? "True".Quote() : "False".Quote());
        }

        private static void AppendCompany(StringBuilder functionBuilder, string company, FunctionLiterals literals)
        {
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append("\"Company=\"");
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append(company.Quote());
        }

        private static void AppendDataSource(StringBuilder functionBuilder, string dataSource, FunctionLiterals literals)
        {
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append("\"DataSource=\"");
            functionBuilder.Append(literals.ListSeparatorLocal);
            functionBuilder.Append(dataSource.Quote());
        }

        // Return true if the specified dataSource name does not reference the default data source
        private static bool AddDataSourceFilter(string dataSource)
        {
            // Example: with default "Business Central", passing "Business Central", null or an
            // empty string gives false, so no DataSource= argument is added.
            return !string.IsNullOrEmpty(dataSource) && JetDataSourceSettings.DataSources.Default.Name != dataSource;
        }

        private static bool AddCompanyFilter(string company, string dataSourceName)
        {
            var dataSource = string.IsNullOrEmpty(dataSourceName)
                                    ? JetDataSourceSettings.DataSources.Default
                                    : JetDataSourceSettings.DataSources[dataSourceName];

            // Company= is added only when the resolved source supports companies, a company is
            // given, and it differs from that source's default company.
            return dataSource.SupportsCompanies && !string.IsNullOrEmpty(company) && dataSource.DefaultCompany != company;
        }
    }
}
