/*
 * Writes query formulas into a worksheet: an NL formula that defines a query, and NF formulas that
 * read single fields from an NL record cell. Drop first searches the selected row or column for an
 * existing record NL that matches the same table, data source and company. If it finds one, it
 * merges the new fields into that formula and writes NF cells beside it. Otherwise it writes a new
 * NL, and only Rows and Columns queries then get NF cells. Range is the shared cursor: each write
 * lands on the current Range, then IncrementRange or FindEmptyDropRange moves it, so steps must
 * run in this order.
 */
using Telrirex.Excel.Shared.Enums;
using Telrirex.Functions;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Drawing;
using System.Text;

namespace Telrirex.Excel
{
    /// <summary>
    /// Derives from BelroTiaException and adds no data; each constructor forwards its arguments
    /// unchanged to the base, and the protected one supports serialization.
    /// </summary>
    [Serializable()]
    internal class FunctionDropperException : BelroTiaException
    {
        public FunctionDropperException() : base() { }
        public FunctionDropperException(string message) : base(message) { }
        public FunctionDropperException(string message, Exception inner) : base(message, inner) { }
        protected FunctionDropperException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds the settings for one drop; Range is the only state that changes after construction,
    /// and it always names the cell the next formula goes into.
    /// </summary>
    class FunctionDropper
    {
        public TelrirexRange Range { get; private set; }
        private ExcelEvaluator Evaluator { get; set; }
        private QueryInfo QueryInfo { get; set; }
        private TelrirexWorksheet myWorksheet;
        /// <summary>
        /// Resolved from Range's parent on first use and then cached, so later reassignments of
        /// Range do not refresh it.
        /// </summary>
        private TelrirexWorksheet Worksheet
        {
            get
            {
                return myWorksheet ?? (myWorksheet = (TelrirexWorksheet)Range.Parent);
            }
        }
        private ReplicatorInfo ReplicatorInfo { get; set; }
        private string DataSourceName { get; set; }
        private string CompanyName { get; set; }
        /// <summary>
        /// Optional captions matched to QueryInfo.Fields by index; when this is null or shorter
        /// than the field list, the field name is used instead.
        /// </summary>
        private StringCollection Headers { get; set; }
        /// <summary>
        /// When true, DropNL writes every field into the NL formula's third argument, even for
        /// non-record queries.
        /// </summary>
        private bool UseFieldCache { get; set; }

        /// <summary>
        /// Only stores its arguments; the worksheet is not touched until Drop is called.
        /// </summary>
        public FunctionDropper(ExcelEvaluator evaluator, TelrirexRange range, QueryInfo queryInfo, ReplicatorInfo replicatorInfo,
            string dataSourceName, string companyName, bool useFieldCache, StringCollection headers = null)
        {
            Evaluator = evaluator;
            QueryInfo = queryInfo;
            Range = range;
            ReplicatorInfo = replicatorInfo;
            DataSourceName = dataSourceName;
            CompanyName = companyName;
            UseFieldCache = useFieldCache;
            Headers = headers;
        }

        public void Drop()
        {
            // Row 1 is rejected because header captions and Fit/Hide tags are placed in the row
            // above and in row 1, which would fall off the sheet.
            if (this.Range.Row == 1)
                throw new BelroTiaException(StringResources.InvalidFunctionDropRangeMessage);

            TelrirexLogger.Instance.Log();

            // The search runs before Range is cleared or moved, so it looks along the row or
            // column of the original selection.
            var recordRange = FindRecordInDropRange();

            TelrirexLogger.Instance.Log(() =>
            {
                return "recordRange: " + (recordRange?.GetAddress() ?? "null");
            });

            // Passed as needColumnHeader: for every query except Count and CountUnique, the drop
            // row is pushed down to at least 3 (unless the replicator is Columns). Example:
            // selecting B2 for a Sum query with a Rows replicator starts the search at B3.
            var missingKeyCol = QueryInfo.QueryType != QueryTypes.Count
                                && QueryInfo.QueryType != QueryTypes.CountUnique;

            // Taken from the original selection before it moves; DropFunction receives it but only
            // logs it.
            var headerRange = GetHeaderCell(this.Range);

            TelrirexLogger.Instance.Log(() =>
            {
                return "headerRange: " + (headerRange?.GetAddress() ?? "null");
            });

            // Clearing the selected cell first lets FindEmptyDropRange settle back on it when no
            // adjustment pushes the start elsewhere.
            this.Range.Formula = string.Empty;
            this.Worksheet.MarkAsTelrirexWorksheet();
            this.Range = FindEmptyDropRange(this.Range.Row, this.Range.Column, missingKeyCol);

            TelrirexLogger.Instance.Log(() =>
            {
                return "Range: " + (Range?.GetAddress() ?? "null");
            });

            // DropFunction returns a cell only for Rows and Columns queries, so every other query
            // ends after the single NL formula.
            if (recordRange == null)
            {
                recordRange = DropFunction(headerRange);
            }

            if (recordRange != null)
                DropNFs(recordRange);
        }

        /// <summary>
        /// Writes one NF per field, each at the current Range, moving Range after every write;
        /// Headers[i] supplies the caption for field i when present.
        /// </summary>
        private void DropNFs(TelrirexRange recordRange)
        {
            TelrirexLogger.Instance.Log(() =>
            {
                return "recordRange: " + recordRange.GetAddress();
            });

            // The reused record must list the new fields before NF cells refer to them, so the
            // merge comes first.
            AddFieldsToExistingFieldCache(recordRange);

            for (int i = 0; i < QueryInfo.Fields.Count; i++)
            {
                var field = QueryInfo.Fields[i];

                string header;

                if (Headers != null && Headers.Count > i)
                    header = Headers[i];
                else header = field;

                this.DropNF(recordRange, field, header);
                IncrementRange();
            }
        }

        /// <summary>
        /// Writes a new NL at Range. For record queries that cell becomes the record and Range
        /// steps past it so NF cells follow. For other queries the NL shows the value itself, gets
        /// a caption, and null is returned so no NF cells are written.
        /// </summary>
        private TelrirexRange DropFunction(TelrirexRange headerRange)
        {
            TelrirexLogger.Instance.Log(() =>
            {
                return "headerRange: " + (headerRange?.GetAddress() ?? "null");
            });

            DropNL();

            if (QueryInfo.QueryType == QueryTypes.Rows || QueryInfo.QueryType == QueryTypes.Columns)
            {
                var recordRange = this.Range;
                IncrementRange();
                return recordRange;
            }

            // Headers[0] wins when present; otherwise Fields must hold at least one entry or the
            // index fails.
            string fieldName = Headers == null || Headers.Count == 0 ? QueryInfo.Fields[0] : Headers[0];

            AddHeader(fieldName);
            AddFitTag();

            return null;
        }

        /// <summary>
        /// Adds fields to the NL() CacheFields argument (if needed).
        /// </summary>
        /// <param name="recordRange">NL() Range</param>
        private void AddFieldsToExistingFieldCache(TelrirexRange recordRange)
        {
            // Merging happens only when the record already carries a field list; a record whose
            // third argument is empty or missing is left unchanged.
            TelrirexLogger.Instance.Log();

            Function nlFunction = FunctionParser.Parse(recordRange.FormulaString);
            FieldCollection existingFields = GetFieldArgument(nlFunction.Args);

            if (existingFields.Count > 0)
            {
                foreach (var field in QueryInfo.Fields)
                {
                    // Fields are compared and added in quoted form. Example: an existing list of
                    // "A","B" and query fields A,C gives "A","B","C".
                    var quotedField = field.Quote();
                    if (!existingFields.Contains(quotedField))
                        existingFields.Add(quotedField);
                }

                // The parsed array is replaced by its text form, which BuildFunctionString appends
                // verbatim, and the whole formula is then rewritten into the cell.
                nlFunction.Args[2] = BuildFieldString(existingFields);
                recordRange.Formula = BuildFunctionString(nlFunction);
            }
        }

        /// <summary>
        /// Returns the third argument as a flat list of strings: an array gives its elements, a
        /// single value gives a one-item list, and null entries are skipped. With fewer than three
        /// arguments the list is empty.
        /// </summary>
        private FieldCollection GetFieldArgument(object[] args)
        {
            FieldCollection fields = new FieldCollection();

            if (args.Length > 2)
            {
                object fieldArgument = args[2];

                if (fieldArgument != null)
                {
                    // Enumerating an Array visits every element, so a two-dimensional array
                    // literal flattens in row-major order.
                    var argsCollection = fieldArgument as Array ?? new object[] { fieldArgument };
                    foreach (var field in argsCollection)
                    {
                        if (field != null)
                            fields.Add(field.ToString());
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Rebuilds "=Name(a,b,...)" from the parsed function. A null argument appends nothing,
        /// which leaves an empty slot between its commas.
        /// </summary>
        private string BuildFunctionString(Function function)
        {
            TelrirexLogger.Instance.Log();

            StringBuilder sb = new StringBuilder("=");
            sb.Append(function.Name);
            sb.Append("(");
            for (int i = 0; i < function.Args.Length; i++)
            {
                // Array arguments are rendered through ArrayToString as a two-dimensional object
                // array; all other arguments are appended through their string form.
                if (function.Args[i] is Array)
                    sb.Append(ExcelEvaluator.ArrayToString(function.Args[i] as object[,], false));
                else sb.Append(function.Args[i]);
                // A comma follows every argument except the last.
                if (i < function.Args.GetUpperBound(0))
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        private void DropNL()
        {
            TelrirexLogger.Instance.Log();

            // Arguments are written in a fixed order: what, table, optional field list, then
            // name/value pairs for table name, duplicates, data source and company.
            StringBuilder functionString = new StringBuilder("=NL");
            functionString.Append("(");
            functionString.Append(GetWhatString().Quote());
            functionString.Append(",");
            functionString.Append(QueryInfo.Table.Quote());
            functionString.Append(",");

            // With the field cache on, or for a Telrirex query, every field goes into the formula
            // as a list. Otherwise only a single field is written, and only for non-record
            // queries.
            if (UseFieldCache || QueryInfo.QueryType == QueryTypes.Telrirex)
                functionString.Append(BuildFieldString(QueryInfo.Fields, quote: true));
            else if (QueryInfo.Fields.Count == 1 && QueryInfo.QueryType != QueryTypes.Columns
                                                 && QueryInfo.QueryType != QueryTypes.Rows)
                functionString.Append(QueryInfo.Fields[0].Quote());

            // Each builder starts with its own comma, so when no field list was written the third
            // slot stays empty, which FunctionIsRecord treats as a record. Example: a Rows query
            // with a data source but no cache gives NL(what,"T",,key,"DS").
            BuildTableNameString(functionString);
            BuildIncludeDuplicatesString(functionString);
            BuildDataSourceString(functionString);
            BuildCompanyString(functionString);

            // Without any trailing pairs the builder ends in a comma after the table. Example: a
            // Rows query with no cache, data source or company becomes NL(what,"T").
            if (functionString.ToString().EndsWith(","))
                functionString.Remove(functionString.Length - 1, 1);

            functionString.Append(")");

            TelrirexLogger.Instance.Log(() =>
            {
                return string.Format("Formula string: {0}", functionString);
            });

            // Only OutOfMemoryException is wrapped, with the formula text in the message; other
            // failures propagate unchanged.
            try
            {
                Range.Formula = functionString.ToString();
            }
            catch (OutOfMemoryException ex)
            {
                TelrirexLogger.Instance.Log(ex);
                throw new BelroTiaException(string.Format(StringResources.FormulaDropFailedMessage, Environment.NewLine, functionString), ex);
            }

            // Hide must run before Fit: each tag is added only if the other is absent, so record
            // queries end up with Hide and Fit is then skipped.
            AddHideTag();
            AddFitTag();

        }

        /// <summary>
        /// Added only for Telrirex queries that include duplicates, as a quoted key followed by a
        /// quoted true value.
        /// </summary>
        private void BuildIncludeDuplicatesString(StringBuilder functionString)
        {
            TelrirexLogger.Instance.Log();

            if (QueryInfo.QueryType == QueryTypes.Telrirex && QueryInfo.IncludeDuplicates)
            {
                functionString.Append(",");
                functionString.Append(TagResources.IncludeDuplicatesEquals.Quote());
                functionString.Append(",");
                functionString.Append(TagResources.True.Quote());

                TelrirexLogger.Instance.Log(() =>
                {
                    return string.Format("Formula string: {0}", functionString);
                });
            }
        }

        /// <summary>
        /// Telrirex queries repeat the table as a named pair in addition to the second positional
        /// argument.
        /// </summary>
        private void BuildTableNameString(StringBuilder functionString)
        {
            TelrirexLogger.Instance.Log();

            if(QueryInfo.QueryType == QueryTypes.Telrirex)
            {
                functionString.Append(",");
                functionString.Append(TagResources.TableNameEquals.Quote());
                functionString.Append(",");
                functionString.Append(QueryInfo.Table.Quote());

                TelrirexLogger.Instance.Log(() =>
                {
                    return string.Format("Formula string: {0}", functionString);
                });
            }
        }

        /// <summary>
        /// Skipped for a null or empty company; DropNL always calls it after the data source pair.
        /// </summary>
        private void BuildCompanyString(StringBuilder functionString)
        {
            TelrirexLogger.Instance.Log();

            if (!string.IsNullOrEmpty(CompanyName))
            {
                functionString.Append(",");
                functionString.Append(TagResources.CompanyEquals.Quote());
                functionString.Append(",");
                functionString.Append(CompanyName.Quote());

                TelrirexLogger.Instance.Log(() =>
                {
                    return string.Format("Formula string: {0}", functionString);
                });
            }
        }

        /// <summary>
        /// Skipped for a null or empty data source name.
        /// </summary>
        private void BuildDataSourceString(StringBuilder functionString)
        {
            TelrirexLogger.Instance.Log();

            if (!string.IsNullOrEmpty(DataSourceName))
            {
                functionString.Append(",");
                functionString.Append(TagResources.DataSourceEquals.Quote());
                functionString.Append(",");
                functionString.Append(DataSourceName.Quote());

                TelrirexLogger.Instance.Log(() =>
                {
                    return string.Format("Formula string: {0}", functionString);
                });
            }
        }

        /// <summary>
        /// Produces =NF(recordAddress,"field") at the current Range, then sets a caption and a Fit
        /// tag relative to that same cell, before the caller moves Range.
        /// </summary>
        private void DropNF(TelrirexRange recordRange, string field, string header)
        {
            TelrirexLogger.Instance.Log();

            StringBuilder functionString = new StringBuilder("=NF");
            functionString.Append("(");
            functionString.Append(this.GetCellAddress(recordRange));
            functionString.Append(",");
            functionString.Append(field.Quote());
            functionString.Append(")");

            TelrirexLogger.Instance.Log(() =>
            {
                return string.Format("Formula string: {0}", functionString);
            });

            Range.Formula = functionString.ToString();
            AddHeader(header);
            AddFitTag();
        }

        /// <summary>
        /// A Rows replicator fixes the row and leaves the column relative, a Columns replicator
        /// fixes the column, and any other type fixes both.
        /// </summary>
        private string GetCellAddress(TelrirexRange cell)
        {
            switch (ReplicatorInfo.ReplicatorType)
            {
                case ReplicatorTypes.Rows:
                    return cell.GetAddress(AddressMode.RowAbsolute);
                case ReplicatorTypes.Columns:
                    return cell.GetAddress(AddressMode.ColumnAbsolute);
                default:
                    return cell.GetAddress(AddressMode.Absolute);
            }
        }

        /// <summary>
        /// Increment the range according to the replicator type.
        /// </summary>
        private void IncrementRange()
        {
            switch (ReplicatorInfo.ReplicatorType)
            {
                case ReplicatorTypes.Rows:
                    this.Range = FindEmptyDropRange(this.Range.Row, this.Range.Column + 1, true);
                    break;
                case ReplicatorTypes.Columns:
                    this.Range = FindEmptyDropRange(this.Range.Row + 1, this.Range.Column, true);
                    break;
            }
        }

        /// <summary>
        /// Comma-delimited string of the fields.
        /// </summary>
        private string BuildFieldString(FieldCollection fields, bool quote)
        {
            if (quote)
            {
                var quotedFields = new FieldCollection(fields);
                for (int i = 0; i < fields.Count; i++)
                {
                    quotedFields[i] = fields[i].Quote();
                }

                fields = quotedFields;
            }

            return BuildFieldString(fields);
        }

        /// <summary>
        /// Comma-delimited string of the fields.
        /// </summary>
        private string BuildFieldString(FieldCollection fields)
        {
            TelrirexLogger.Instance.Log();

            StringBuilder fieldString = new StringBuilder();
            // Record and Telrirex queries always take an array literal, even for one field.
            // Example: Rows with field A gives {"A"}, while Sum with field A gives "A".
            var needCurlyBrackets = fields.Count > 0 &&
                                    (QueryInfo.QueryType == QueryTypes.Rows ||
                                     QueryInfo.QueryType == QueryTypes.Columns ||
                                     QueryInfo.QueryType == QueryTypes.Telrirex);

            // Zero fields give an empty string, and two or more always get braces, whatever the
            // query type.
            if (fields.Count > 1 | needCurlyBrackets)
            {
                fieldString.Append("{");
                fieldString.Append(fields.Join(","));
                fieldString.Append("}");
            }
            else if (fields.Count == 1)
                fieldString.Append(fields[0]);

            TelrirexLogger.Instance.Log(() =>
            {
                return fieldString;
            });

            return fieldString.ToString();
        }

        /// <summary>
        /// The header is row 1 of Range's column. Example: Range at D5 gives D1. Fit is added
        /// unless that column already holds a record NL or D1 is tagged Hide.
        /// </summary>
        private void AddFitTag()
        {
            TelrirexRange headerRange = this.Range.Offset(-(this.Range.Row - 1), 0);
            if (!RecordFormulaInColumn() && !headerRange.ContainsTag(TelrirexTags.Hide))
                headerRange.AddTag(TelrirexTags.Fit);
        }

        /// <summary>
        /// For record queries the header is column A of Range's row under a Columns replicator, or
        /// row 1 of Range's column otherwise. The whole row or column is greyed, and it is tagged
        /// Hide unless already tagged Fit.
        /// </summary>
        private void AddHideTag()
        {
            if (QueryInfo.QueryType == QueryTypes.Rows || QueryInfo.QueryType == QueryTypes.Columns)
            {
                TelrirexRange headerRange;
                if (ReplicatorInfo.ReplicatorType == ReplicatorTypes.Columns)
                {
                    headerRange = this.Range.Offset(0, -(this.Range.Column - 1));
                    headerRange.EntireRow.FontColor = Color.Silver;
                }
                else
                {
                    headerRange = this.Range.Offset(-(this.Range.Row - 1), 0);
                    headerRange.EntireColumn.FontColor = Color.Silver;
                }

                if (!headerRange.ContainsTag(TelrirexTags.Fit))
                    headerRange.AddTag(TelrirexTags.Hide);
            }
        }

        private bool RecordFormulaInColumn()
        {
            // Only the first matching cell in the column is checked for record shape.
            var firstRecord = this.Range.EntireColumn.Find(new[] { "=NL(\"Rows", "=NL(\"Columns" }, SearchDirection.DownColumns);
            if (firstRecord != null)
            {
                var functionArgs = FunctionParser.Parse(firstRecord.FormulaString).Args;
                return FunctionIsRecord(functionArgs);
            }

            return false;
        }

        private void AddHeader(string fieldName)
        {
            // Captions are written only where the cell above is empty. Count, Table and Telrirex
            // queries get no caption.
            var headerCell = this.GetHeaderCell(this.Range);

            // Null when the replicator is Columns or the cell above is occupied; nothing is
            // written then.
            if (headerCell != null)
            {
                switch (this.QueryInfo.QueryType)
                {
                    case QueryTypes.Count:
                    case QueryTypes.CountUnique:
                    case QueryTypes.Table:
                    case QueryTypes.Telrirex:
                    case QueryTypes.TableCount:
                        break;
                    case QueryTypes.Sum:
                        headerCell.Formula = string.Format(StringResources.SumHeaderCaption, fieldName);
                        break;
                    default:
                        headerCell.Formula = fieldName;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds NL's first argument. Without a replicator it maps Count, CountUnique and Sum to
        /// translated names, Telrirex to the table tag, CubeValue to its tag, and anything else to
        /// First. With a replicator it uses the translated type name, adding "=Region" when Region
        /// exceeds 1 and the type is not Table; for example, Rows with Region 3 gives the Rows tag
        /// followed by "=3".
        /// </summary>
        private string GetWhatString()
        {
            var replicatorType = ReplicatorInfo.ReplicatorType;
            var queryType = this.QueryInfo.QueryType;

            if (replicatorType == ReplicatorTypes.None)
            {
                if (queryType == QueryTypes.Count || queryType == QueryTypes.CountUnique || queryType == QueryTypes.Sum)
                    return TelrirexTags.Translate(queryType.ToString());

                if (queryType == QueryTypes.Telrirex)
                    return TagResources.Table;

                if (queryType == QueryTypes.CubeValue)
                    return TagResources.CubeValue;

                return TagResources.First;
            }

            var formattedReplicatorType = TelrirexTags.Translate(replicatorType.ToString());
            if (replicatorType != ReplicatorTypes.Table && ReplicatorInfo.Region > 1)
                formattedReplicatorType = string.Format("{0}={1}", formattedReplicatorType, ReplicatorInfo.Region);

            return formattedReplicatorType;
        }

        /// <summary>
        /// After clamping the start, it steps over non-empty cells until one is empty: down for a
        /// Columns replicator, right otherwise. Example with Rows: B3 and C3 occupied, D3 empty,
        /// gives D3.
        /// </summary>
        private TelrirexRange FindEmptyDropRange(int row, int column, bool needColumnHeader)
        {
            TelrirexLogger.Instance.Log(() =>
            {
                return string.Format("row: {0}, column: {1}, needColumnHeader: {2}.", row, column, needColumnHeader);
            });

            AdjustDropLocation(ref row, ref column, needColumnHeader);

            var formulaCell = this.Worksheet.Cell(row, column);

            int rowIncrement = 0, columnIncrement = 0;

            while (!string.IsNullOrEmpty(formulaCell.FormulaString))
            {
                // At the last column the scan moves to the next row; because the step below still
                // adds one, it resumes at the starting column plus one.
                if (column + columnIncrement >= this.Worksheet.MaxColumns)
                {
                    rowIncrement += 1;
                    columnIncrement = 0;
                }

                // At the last row the row offset resets and the scan shifts one column right.
                if (row + rowIncrement >= this.Worksheet.MaxRows)
                {
                    rowIncrement = 0;
                    columnIncrement += 1;
                }

                if (ReplicatorInfo.ReplicatorType == ReplicatorTypes.Columns)
                    rowIncrement += 1;
                else columnIncrement += 1;

                formulaCell = Worksheet.Cell(row + rowIncrement, column + columnIncrement);
            }

            TelrirexLogger.Instance.Log(() => { return formulaCell?.GetAddress() ?? string.Empty; });

            return formulaCell;
        }

        /// <summary>
        /// Column A is never used for a drop, so the minimum column is 2; the row limit comes from
        /// GetRowDropLocation.
        /// </summary>
        private void AdjustDropLocation(ref int row, ref int column, bool needColumnHeader)
        {
            row = GetRowDropLocation(row, needColumnHeader);

            if (column < 2)
                column = 2;
        }

        /// <summary>
        /// Example: row 1 becomes 3 when a header row is needed and the replicator is not Columns,
        /// and 2 otherwise; larger rows pass through unchanged.
        /// </summary>
        private int GetRowDropLocation(int row, bool needColumnHeader)
        {
            if (needColumnHeader && ReplicatorInfo.ReplicatorType != ReplicatorTypes.Columns)
            {
                if (row < 3)
                    row = 3;
            }
            else if (row < 2)
                row = 2;

            return row;
        }

        /// <summary>
        /// Get the header cell for the function.
        /// </summary>
        /// <param name="formulaCell">The formula cell.</param>
        /// <returns></returns>
        private TelrirexRange GetHeaderCell(TelrirexRange formulaCell)
        {
            TelrirexRange headerCell = null;

            // Only the cell directly above counts, and only when it is empty and the replicator is
            // not Columns; otherwise null keeps captions from overwriting content.
            if (ReplicatorInfo.ReplicatorType != ReplicatorTypes.Columns &&
                String.IsNullOrEmpty(this.Worksheet.Cell(formulaCell.Row - 1, formulaCell.Column).FormulaString))
                headerCell = this.Worksheet.Cell(formulaCell.Row - 1, formulaCell.Column);

            return headerCell;
        }

        /// <summary>
        /// Walks the matches from FindRecordRange in order, each search starting after the previous
        /// hit. It stops at the first match that has record shape and whose evaluated arguments
        /// pass CanUseRecord; otherwise it returns null.
        /// </summary>
        private TelrirexRange FindRecordInDropRange()
        {
            TelrirexLogger.Instance.Log();

            var foundMatch = false;
            var found = this.FindRecordRange(null);

            while (found != null)
            {
                TelrirexLogger.Instance.Log(() =>
                {
                    return "found address: " + found.GetAddress();
                });

                object[] functionArgs = FunctionParser.Parse(found.FormulaString).Args;

                if (FunctionIsRecord(functionArgs))
                {
                    // Try to evaluate function args
                    var record = new NLFunction(GetEvaluatedFunctionArgs(functionArgs));

                    if (CanUseRecord(record))
                    {
                        foundMatch = true;

                        TelrirexLogger.Instance.Log(() =>
                        {
                            return "found range: " + found.GetAddress();
                        });

                        break;
                    }
                }

                found = this.FindRecordRange(after: found);
            }

            if (!foundMatch)
                return null;

            return found;
        }

        /// <summary>
        /// Rows searches Range's row for NL Rows text, and Columns searches its column for NL
        /// Columns text. With no replicator it searches only for a First query, row first and then
        /// column. Any other replicator type finds nothing.
        /// </summary>
        private TelrirexRange FindRecordRange(TelrirexRange after)
        {
            TelrirexLogger.Instance.Log(() =>
            {
                return "after: " + (after?.GetAddress() ?? "null");
            });

            TelrirexRange recordRange = null;

            switch (this.ReplicatorInfo.ReplicatorType)
            {
                case ReplicatorTypes.Rows:
                    return this.Range.EntireRow.Find("=NL(\"Rows", SearchDirection.AcrossRows, after);
                case ReplicatorTypes.Columns:
                    return this.Range.EntireColumn.Find("=NL(\"Columns", SearchDirection.DownColumns, after);
                case ReplicatorTypes.None:
                    // Only search for =First() if we are actively dropping one
                    if (this.QueryInfo.QueryType == QueryTypes.First)
                    {
                        // Search in row first, then in column.
                        if (after == null || after.Row == this.Range.Row)
                            recordRange = this.Range.EntireRow.Find("=NL(\"First", SearchDirection.AcrossRows, after);
                        // Once a hit has come from the column, after sits in another row, so later
                        // calls skip the row search and continue down the column.
                        if (recordRange == null)
                        {
                            if (after == null || after.Column == this.Range.Column)
                                recordRange = this.Range.EntireColumn.Find("=NL(\"First", SearchDirection.DownColumns,
                                    after);
                        }
                    }

                    break;
            }

            TelrirexLogger.Instance.Log(() =>
            {
                return "recordRange: " + (recordRange?.GetAddress() ?? "null");
            });

            return recordRange;
        }

        /// <summary>
        /// A record is reusable only if it is a Rows or Columns query on the same table, data
        /// source and company, each compared with IsEquivalentTo.
        /// </summary>
        private bool CanUseRecord(NLFunction record)
        {
            if (record.QueryInfo.QueryType != QueryTypes.Columns && record.QueryInfo.QueryType != QueryTypes.Rows)
                return false;

            if (!DataSourceName.IsEquivalentTo(record.DataSourceName))
                return false;

            if (!CompanyName.IsEquivalentTo(record.CompanyName))
                return false;

            if (!QueryInfo.Table.IsEquivalentTo(record.QueryInfo.Table))
                return false;

            return true;
        }

        /// <summary>
        /// A first argument of Count rules the formula out. Otherwise it is a record when the third
        /// argument is missing, null, an array or an empty string, and not a record when that
        /// argument is any other value. Example: NL("Rows","T") is a record, but
        /// NL("First","T","A") is not.
        /// </summary>
        private bool FunctionIsRecord(object[] functionArgs)
        {
            if (functionArgs.GetUpperBound(0) >= 0
                 && TelrirexTags.AreEqual(functionArgs[0].ToString().Unquote(), "Count"))
            {
                return false;
            }

            if (functionArgs.GetUpperBound(0) >= 2)
            {
                var fileArg = functionArgs[2];

                if (fileArg == null)
                    return true;

                if (fileArg is Array || (fileArg is string && string.IsNullOrEmpty((string)fileArg)))
                    return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Array literals are kept as they are and every other argument goes through
        /// Evaluator.Evaluate. A single ExcelEvaluationException discards the whole set by
        /// returning null.
        /// </summary>
        private object[] GetEvaluatedFunctionArgs(object[] nlArgs)
        {
            object[] evaluatedArgs = new object[nlArgs.Length];
            for (int i = 0; i <= nlArgs.GetUpperBound(0); i++)
            {
                try
                {
                    evaluatedArgs[i] = nlArgs[i] is Array ? nlArgs[i] : Evaluator.Evaluate(nlArgs[i]);
                }
                catch (ExcelEvaluationException)
                {
                    // Skip this function, because at least one argument can't be evaluated
                    return null;
                }
            }
            return evaluatedArgs;
        }
    }
}
