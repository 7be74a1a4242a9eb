/*
 * Builds JSON text for four function definitions in JSON Schema form. Each definition is an object
 * with a name, a description and a parameters object, whose properties, required list, item
 * schemas and minItems describe the arguments a caller must supply. The three report definitions
 * share property schemas through the private Build* helpers, so a change to one helper reaches
 * every definition that uses it. The definitions differ only in which properties they expose and
 * which they require. Anonymous objects are serialized with default System.Text.Json options, so
 * each C# member name becomes a JSON key unchanged, matching the keys the model classes read back
 * from a JObject.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telrirex.AI.Shared
{
    /// <summary>
    /// Holds no state. Every public method builds new anonymous objects and serializes them on each
    /// call, so nothing is cached or shared between calls.
    /// </summary>
    public static class FunctionSignatures
    {
        // Common descriptions to avoid duplication
        private const string CommonXmlDescription =
            @"Creates a tabular report using one or more tables from Microsoft Business Central. 
The tables are defined as XML documents with the following structure:
```xml
<table name=""TABLE_NAME"">
  <field name=""FIELD_NAME""/>
  <relatedtable name=""OTHER_TABLE"">
    <relatedfield source=""THIS_TABLE_FIELD"" target=""OTHER_TABLE_FIELD""/>
  </relatedtable>
</table>
```
Only the fields declared in the `<field>` elements are available for selection.
Only the fields declared in the `<relatedfield>` elements are available for joining.

The function takes a list of tables and their fields, optional filters, and explicit joins to connect the tables. IMPORTANT: Before adding joins to lookup tables (Customer, Vendor, Item, etc.), check if the primary table already contains descriptive fields like 'Sell-to Customer Name', 'Bill-to Customer Name', 'Buy-from Vendor Name', 'Item Description'. If the field exists in the primary table, use it directly without joining. Prefer single-table reports when all fields exist in the primary table. For fields of type Option, we specify allowed option values and their respective caption values as  <field name=""FIELD_NAME"" allowedOptionValues=""value1, value2, value3...etc"" allowedOptionCaptionValues=""value1, value2, value3...etc"" /> take this into account when filtering data. If the user specifies an operation not supported (like grouping or calculations), still create the report but give a clarification in the output about what parts were not accomplished - do not claim capabilities that were not delivered explicitly via this function.";

        /// <summary>
        /// Both suffixes are appended to the shared XML description, so the two plain report
        /// definitions carry identical guidance and differ only in the closing sentence about
        /// column formats. The leading space keeps that sentence from running into the last
        /// sentence of the shared text.
        /// </summary>
        private const string CreateReportSuffix = " This function is not able to specify column formats.";
        /// <summary>
        /// Of the two non-grouped definitions, only CreateReportWithColumnFormatting uses this
        /// suffix, and it is also the only one of the two to expose fontFormats, numberFormats and
        /// title.
        /// </summary>
        private const string CreateReportWithFormattingSuffix = " This function is able to specify column formats (font and number formats).";

        /// <summary>
        /// Builds the CreateReport definition. Tables, joins, filters and limit are required, while
        /// sheetPerCompany and moveReportOptions may be left out. It has no formatting or title
        /// properties, which agrees with the suffix appended to its description.
        /// </summary>
        public static string GetNLTableFunctionSignature()
        {
            // Member names of the anonymous type become JSON keys verbatim. Renaming one here
            // therefore renames the key the caller sees and the key that parsers such as TableSpec
            // or FilterSpec look up.
            var function = new
            {
                name = "CreateReport",
                description = CommonXmlDescription + CreateReportSuffix,
                parameters = new
                {
                    type = "object",
                    properties = new
                    {
                        tables = BuildTablesProperty(),
                        joins = BuildJoinsProperty(),
                        filters = BuildFiltersProperty(),
                        limit = BuildLimitProperty(),
                        sheetPerCompany = BuildSheetPerCompanyProperty(),
                        moveReportOptions = BuildMoveReportOptionsProperty()
                    },
                    required = new[] { "tables", "joins", "filters", "limit" }
                }
            };
            // The Build* helpers return object, but System.Text.Json writes a member declared as
            // object using its runtime type. The nested schemas therefore appear in full rather
            // than as empty objects.
            return JsonSerializer.Serialize(function);
        }

        /// <summary>
        /// Builds CreateReportWithColumnFormatting. It has the same table, join and filter schema
        /// as CreateReport, plus font formats, number formats and a title. Only tables, joins and
        /// filters are required, so limit, unlike in CreateReport, may be omitted.
        /// </summary>
        public static string GetNLRowsFunctionSignature()
        {
            // The position of a property inside properties has no bearing on whether it is
            // required; only the required array decides that, which is why limit is optional here
            // although it is present.
            var function = new
            {
                name = "CreateReportWithColumnFormatting",
                description = CommonXmlDescription + CreateReportWithFormattingSuffix,
                parameters = new
                {
                    type = "object",
                    properties = new
                    {
                        tables = BuildTablesProperty(),
                        joins = BuildJoinsProperty(),
                        filters = BuildFiltersProperty(),
                        fontFormats = BuildFontFormatsProperty(),
                        numberFormats = BuildNumberFormatsProperty(),
                        title = BuildTitleProperty(),
                        sheetPerCompany = BuildSheetPerCompanyProperty(),
                        moveReportOptions = BuildMoveReportOptionsProperty(),
                        limit = BuildLimitProperty()
                    },
                    required = new[] { "tables", "joins", "filters" }
                }
            };
            // No JsonSerializerOptions are passed, so the definition comes back as compact,
            // unindented JSON text.
            return JsonSerializer.Serialize(function);
        }

        /// <summary>
        /// Builds CreateGroupedReport. It reuses every property of the formatting definition and
        /// adds groups and options. Groups and options join tables, joins and filters in the
        /// required list, while limit stays optional.
        /// </summary>
        public static string GetCreateGroupedReportFunctionSignature()
        {
            // The description is a literal rather than CommonXmlDescription plus a suffix, so
            // edits to the shared text do not reach this definition. Groups needs at least one
            // item, and its order sets the nesting, with the first group outermost. Options
            // carries hideDetails, showGrandTotal, sort, limitPerGroup, showSubtotals, aggregates
            // and subtotalFields, the keys GroupingOptions reads. Options marks none of them as
            // required, which fits GroupingOptions defaulting each missing one to false, 0 or an
            // empty list.
            var function = new
            {
                name = "CreateGroupedReport",
                description =
                    "Creates a grouped tabular report using one or more tables from Microsoft Business Central. This function supports single and multi-level grouping with subtotals and formatting. Totals policy: Do NOT enable totals by default. If the user only requests grouping and does NOT mention totals/subtotals/sum/summary/aggregate/grand total, then set options.showSubtotals=false and options.showGrandTotal=false. Set options.showSubtotals=true ONLY when the user explicitly asks for subtotals/sums/summary per group. Set options.showGrandTotal=true ONLY when the user explicitly asks for an overall/grand total. Field resolution policy: All table and field names MUST be selected from the attached XML documents; never invent, rename, normalize, or abbreviate field names. When selecting any field (including groups.field, filters.field, sort.field), use this strict order: (1) EXACT MATCH: If a field name exactly matches the user's requested label/token(s), choose it. (2) AMBIGUITY TIE-BREAKERS (when multiple candidates match):     - Prefer the field with the highest exact token overlap with the user's phrase.     - Prefer the shortest/most-base field name (avoid extended variants).     - Avoid fields that add extra qualifier words such as 'Inscription', 'Description', 'Name', 'Text', 'Label', 'Caption', 'Search', or similar,       unless the user explicitly asks for that qualifier. (3) FUZZY/SYNONYM MATCH (ONLY if no exact match exists): Choose the closest existing field name from the SAME table based on label similarity and token overlap. Treat punctuation and separators (/, -, _, .) as token boundaries when matching. Do not substitute a different concept (e.g., do not pick a generic or related field) if a closer label match exists. STRICT JOIN AVOIDANCE RULE: Before adding ANY join to lookup tables (Customer, Vendor, Item, Location, Country/Region, Posting Group, Dimension, etc.), you MUST first check if the PRIMARY table (first table in tables[]) already contains the descriptive field. Common patterns in Business Central primary tables: For 'Customer Name' → check for 'Sell-to Customer Name', 'Bill-to Customer Name', 'Customer Name'; For 'Vendor Name' → check for 'Buy-from Vendor Name', 'Pay-to Vendor Name', 'Vendor Name'; For 'Item Description' → check for 'Item Description', 'Description'. If the descriptive field exists in the primary table, you MUST use that field directly and MUST NOT introduce a join to the lookup table. ONLY add a join if the descriptive field truly does NOT exist in the primary table. If a requested grouping, sorting, filtering, or display field already exists in the PRIMARY table, you MUST use that field directly and MUST NOT introduce an additional join to a related or lookup table. Do NOT add joins for descriptive or name fields unless the user EXPLICITLY asks for them (e.g., 'show Country/Region Name'). Presence of a Code field (e.g., 'Sell-to Customer No.', 'Country/Region Code') in the primary table is sufficient for grouping and does NOT require a join to get the descriptive field. If unsure, prefer NO join and use fields from the primary table only. Violating this rule by adding unnecessary joins is an error. SINGLE TABLE PREFERENCE: If ALL requested fields (display fields, grouping fields, aggregate fields, filter fields) exist in the primary table, use ONLY that table. Set tables=[primary table only] with joins=[] (empty array). This is the preferred and most efficient approach. Example - User requests 'Sales Invoice report showing Customer Name and Sales Total': Correct response uses tables=[Sales Invoice Header only] with fields=['Sell-to Customer Name', 'Amount Including VAT'] and joins=[]. Incorrect response would add Customer table and join, which is unnecessary. Aggregate columns policy: If the user asks for Count / Average / Min / Max (e.g., 'invoice count', 'average price', 'min amount', 'max amount'), you MUST populate options.aggregates with the requested calculations. Use options.subtotalFields ONLY for subtotal/grand-total summation of numeric fields; do NOT use subtotalFields to represent Count/Average/Min/Max. When the user asks for a 'count of invoices' or similar, choose the most appropriate record identifier field (commonly 'No_' on the document header table) and set function='Count'. When defining aggregates, you MUST provide a column label that matches the user's wording (e.g., 'Invoice Count', 'Avg Unit Price'). Group field constraint: When the user requests 'group by X', groups.field MUST be selected from that same table's tables[].fields list whenever possible. If the correct grouping field is not already present in tables[].fields, add it to tables[].fields. After constructing the JSON, every groups.field must exist in that table's tables[].fields list (no exceptions). Do NOT choose a different grouping field (e.g., Dimension fields) if a direct matching field already exists in tables[].fields. GROUPING NOTE: groups.field must always be an existing field name from the specified groups.tableName, following the policies above. Note: Field names are validated and normalized to captions during processing. Grand total note: If the user requests ONLY a 'grand total' (without subtotals), you MUST STILL include options.subtotalFields listing the fields to total. Prefer numeric columns from tables[].fields that align with the user's intent (e.g., Amount, Balance, Total). If the user explicitly requests subtotals, set options.showSubtotals=true and include options.subtotalFields. The tables are defined as XML documents with the same structure as other report functions. This function combines all capabilities of CreateReportWithColumnFormatting plus advanced grouping features. When options.showSubtotals=true, subtotals are calculated only for fields listed in options.subtotalFields. When options.showGrandTotal=true (even without subtotals), you MUST include options.subtotalFields so the engine knows which fields to total at the grand total row.",
                parameters = new
                {
                    type = "object",
                    properties = new
                    {
                        tables = BuildTablesProperty(),
                        joins = BuildJoinsProperty(),
                        filters = BuildFiltersProperty(),
                        groups = new
                        {
                            type = "array",
                            description =
                                "List of grouping fields that define how the data should be grouped. Groups are applied in the order specified (first group is outermost).",
                            items = new
                            {
                                type = "object",
                                properties = new
                                {
                                    tableName = new { type = "string", description = "Table name containing the grouping field." },
                                    field = new
                                    {
                                        type = "string",
                                        description =
                                            "Field name to group by. Must be an existing field name from the specified table XML. IMPORTANT: This field MUST also appear in the same table's tables[].fields list. If it is not present in tables[].fields, add it there. Prefer exact match and shortest/base field name; avoid extended variants unless explicitly requested."
                                    }
                                },
                                required = new[] { "tableName", "field" }
                            },
                            minItems = 1
                        },
                        options = new
                        {
                            type = "object",
                            description =
                                "Grouping and display options. Totals are opt-in only (must be explicitly requested by the user). Example: If user asks 'show subtotal and invoice count', set showSubtotals=true, subtotalFields=['Amount Including VAT'], and aggregates=[{field:'No_',function:'Count',title:'Invoice Count'}].",
                            properties = new
                            {
                                hideDetails = new
                                {
                                    type = "boolean",
                                    description = "If true, generate summary-only (no detail/NF rows). Values are aggregated per deepest group."
                                },
                                showGrandTotal = new
                                {
                                    type = "boolean",
                                    description =
                                        "DEFAULT false. Set to true ONLY if the user explicitly requests an overall/grand total at the end."
                                },
                                sort = new
                                {
                                    type = "array",
                                    description = "List of sort specifications for detail rows within each group.",
                                    items = new
                                    {
                                        type = "object",
                                        properties = new
                                        {
                                            field = new { type = "string", description = "Field name to sort by (without table prefix)" },
                                            direction = new
                                            {
                                                type = "string",
                                                description = "Sort direction: 'asc' for ascending or 'desc' for descending"
                                            }
                                        },
                                        required = new[] { "field", "direction" }
                                    }
                                },
                                limitPerGroup = new
                                {
                                    type = "integer",
                                    description = "Limit the number of detail rows per group (0 for no limit)."
                                },
                                showSubtotals = new
                                {
                                    type = "boolean",
                                    description =
                                        "DEFAULT false. Set to true ONLY if the user explicitly requests subtotals/sums/summary per group. When true, subtotals are calculated only for fields listed in options.subtotalFields."
                                },
                                aggregates = new
                                {
                                    type = "array",
                                    description =
                                        "Aggregate output columns to calculate per group (especially for Count/Average/Min/Max). Use this whenever the user asks for metrics like 'invoice count', 'average', 'min', 'max', etc. Each item defines ONE output column. Field rules: field MUST exist in tables[].fields (accepts 'Table.Field' or 'Field'). For counts like 'invoice count', field should be a record identifier (commonly 'No_') and function must be 'Count'. Title rules: title is REQUIRED and must match the user's requested column title (e.g., 'Invoice Count'). IMPORTANT: If options.hideDetails=true, aggregates define the value columns shown in the report.",
                                    items = new
                                    {
                                        type = "object",
                                        properties = new
                                        {
                                            field = new
                                            {
                                                type = "string",
                                                description =
                                                    "Existing field from tables[].fields. Accepts 'Table.Field' or 'Field'. For invoice/document counts, use the record identifier field (commonly 'No_')."
                                            },
                                            function = new
                                            {
                                                type = "string",
                                                @enum = new[] { "Sum", "Average", "Count", "Min", "Max" },
                                                description =
                                                    "Aggregate function: Sum/Average/Min/Max apply to numeric fields; Count counts matching records. For 'Invoice Count', use function='Count' with field='No_' (or the best identifier field)."
                                            },
                                            title = new
                                            {
                                                type = "string",
                                                description =
                                                    "Header text for this aggregate column. REQUIRED. Use the user's wording exactly (e.g., 'Invoice Count', 'Avg Unit Price')."
                                            }
                                        },
                                        required = new[] { "field", "function", "title" }
                                    },
                                    minItems = 1
                                },
                                subtotalFields = new
                                {
                                    type = "array",
                                    description =
                                        "Explicit list of fields to subtotal. Accepts fully qualified names (e.g., 'Table.Field') or raw field names. When provided, only these fields will be subtotaled. These are validated and normalized to captions; raw names are resolved using the tables[] order.",
                                    items = new { type = "string" },
                                    minItems = 1
                                }
                            }
                        },
                        fontFormats = BuildFontFormatsProperty(),
                        numberFormats = BuildNumberFormatsProperty(),
                        title = BuildTitleProperty(),
                        sheetPerCompany = BuildSheetPerCompanyProperty(),
                        moveReportOptions = BuildMoveReportOptionsProperty(),
                        limit = BuildLimitProperty()
                    },
                    required = new[] { "tables", "joins", "filters", "groups", "options" }
                }
            };
            // The aggregate function member is written @enum because enum is a C# keyword. The @
            // is not part of the member name, so the JSON key is enum, restricting function to
            // Sum, Average, Count, Min or Max.
            return JsonSerializer.Serialize(function);
        }

        /// <summary>
        /// Builds MoveReportOptions, a definition without arguments. Properties serializes to an
        /// empty object and required to an empty array, so a call carries only the name.
        /// </summary>
        public static string GetMoveReportOptions()
        {
            // Unlike the report definitions, this one uses none of the shared helpers. The boolean
            // of the same name on the report definitions comes from BuildMoveReportOptionsProperty
            // instead.
            var function = new
            {
                name = "MoveReportOptions",
                description = "Gets invoked whenever the user wants to move report options to a new sheet",
                parameters = new
                {
                    type = "object",
                    properties = new { },
                    required = new string[] { }
                }
            };

            // Uses the same compact serialization as the report definitions, and returns the whole
            // definition object rather than only its parameters.
            return JsonSerializer.Serialize(function);
        }

        /// <summary>
        /// Schema for the tables argument, shared by all three report definitions. Each item pairs
        /// a tableName with a fields array of at least one entry, and the outer array also needs at
        /// least one item. A report therefore names at least one table with at least one field.
        /// TableSpec reads each item back through the same tableName and fields keys.
        /// </summary>
        private static object BuildTablesProperty()
        {
            return new
            {
                type = "array",
                description =
                    "List of all tables required for the report along with the field selections for each table. Each item contains the table name and the field names from that table.",
                items = new
                {
                    type = "object",
                    properties = new
                    {
                        tableName = new
                        {
                            type = "string",
                            description =
                                "Table name to select fields from. Must be one of the table names from the attached XML documents."
                        },
                        fields = new
                        {
                            type = "array",
                            description =
                                "List of field names from this table. Must be one of the field names from the attached XML documents.",
                            items = new { type = "string" },
                            minItems = 1
                        }
                    },
                    required = new[] { "tableName", "fields" }
                },
                minItems = 1
            };
        }

        /// <summary>
        /// Schema for joins. Each item needs all four of leftTable, leftField, rightTable and
        /// rightField, which JoinSpec reads by the same keys. minItems is 0 so that a single-table
        /// report can pass an empty array; three tables, for example, would typically be linked by
        /// two join items.
        /// </summary>
        private static object BuildJoinsProperty()
        {
            // The rule that every listed table must take part in a join cannot be expressed by the
            // schema, so it exists only in the description text.
            return new
            {
                type = "array",
                description =
                    "Join definitions that relate the tables listed in the `tables` parameter.\nFor n tables you typically need at least n-1 join objects.\nIf only one table is used in the `tables` parameter, supply an empty array.\nAll tables listed in the `tables` parameter **must** participate in the joins.",
                items = new
                {
                    type = "object",
                    properties = new
                    {
                        leftTable = new { type = "string", description = "Name of the left (source) table." },
                        leftField = new { type = "string", description = "Join field from `leftTable`." },
                        rightTable = new { type = "string", description = "Name of the right (target) table." },
                        rightField = new { type = "string", description = "Join field from `rightTable`." }
                    },
                    required = new[] { "leftTable", "leftField", "rightTable", "rightField" }
                },
                minItems = 0
            };
        }

        /// <summary>
        /// Schema for filters. No minItems is set, so an empty array is valid, but each item must
        /// carry tableName, field, expression and userSpecified. FilterSpec reads these back and
        /// converts userSpecified with no fallback, so marking it required here matters to that
        /// parser.
        /// </summary>
        private static object BuildFiltersProperty()
        {
            // The expression is described as never empty, with * as the default when userSpecified
            // is true. A filter the user must confirm therefore still carries a non-empty
            // expression.
            return new
            {
                type = "array",
                description =
                    "Optional list of field filters (across any table). Does not include join fields. Use an empty array when no filters are required. Date ranges must use .. notation.",
                items = new
                {
                    type = "object",
                    description = "Field filter.",
                    properties = new
                    {
                        tableName = new { type = "string", description = "Table name to filter on." },
                        field = new { type = "string", description = "Field name to filter on." },
                        userSpecified = new
                        {
                            type = "boolean",
                            description =
                                "Whether the user has to enter or confirm the default value before running the report. Use `*` as the default value of the expression."
                        },
                        expression = new
                        {
                            type = "string",
                            description =
                                "The expression to filter on. The expression contains either a plain value (equals operator is implicitly assumed) or a set of operator symbols applied to values. The expression **must not be empty**! Use `*` as the default value if it's user specified. Supported operators: =, <>, >, >=, <, <=, .., &, |, *, ?, (), @@, @."
                        }
                    },
                    required = new[] { "tableName", "field", "expression", "userSpecified" }
                }
            };
        }

        /// <summary>
        /// Schema for limit, a plain integer with no minimum or maximum. Because 0 stands for no
        /// limit, a report that should return every row sends 0 wherever the definition requires
        /// limit, as CreateReport does.
        /// </summary>
        private static object BuildLimitProperty()
        {
            return new
            {
                type = "integer",
                description =
                    "Limits the number of rows returned. The limit is only applied **when explicitly requested** by the user. Use 0 for no limit."
            };
        }

        /// <summary>
        /// Boolean schema added to all three report definitions. None of them lists it as required,
        /// so callers may omit it.
        /// </summary>
        private static object BuildSheetPerCompanyProperty()
        {
            return new
            {
                type = "boolean",
                description = "Flag indicating whether or not to create a report for each company"
            };
        }

        /// <summary>
        /// Optional boolean on each report definition. It is separate from the argument-free
        /// MoveReportOptions function built by GetMoveReportOptions.
        /// </summary>
        private static object BuildMoveReportOptionsProperty()
        {
            return new
            {
                type = "boolean",
                description =
                    "Flag indicating whether to move report options to a new sheet or not as specified by the user, report options would be considered userSpecified filters"
            };
        }

        /// <summary>
        /// Optional title schema, used only by the formatting and grouped definitions; CreateReport
        /// has no title argument.
        /// </summary>
        private static object BuildTitleProperty()
        {
            return new
            {
                type = "string",
                description = "Report title (company will be automatically appended for per company reports)"
            };
        }

        /// <summary>
        /// Schema for fontFormats. Each item pairs a field written as table.field with one of the
        /// format words listed in the description. Format has no enum, so the allowed values rest
        /// on the description text alone. ColumnFormatSpec reads both keys.
        /// </summary>
        private static object BuildFontFormatsProperty()
        {
            // The description asks for an empty array instead of null when no formatting is
            // wanted. The items carry no required list, so an item with only field or only format
            // still matches the schema.
            return new
            {
                type = "array",
                description =
                    "A list of the column font formats, each item specified as tableName.Field : format key value pairs, where format can be normal, italic, bold, or bolditalic, or empty list if no formatting specified, do not return null.",
                items = new
                {
                    type = "object",
                    properties = new
                    {
                        field = new
                        {
                            type = "string",
                            description =
                                "The field which font formatting will be applied to. Includes tablename and field joined by a period (tablename.field)"
                        },
                        format = new
                        {
                            type = "string",
                            description =
                                "The font format type which will be applied to the selected field, can contain a value of normal, italic, bold, or bolditalic"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Schema for numberFormats, shaped like fontFormats with the same field and format keys,
        /// so both arrays can be parsed by ColumnFormatSpec. Format holds an Excel number format
        /// string such as #,##0.00, and no member is required.
        /// </summary>
        private static object BuildNumberFormatsProperty()
        {
            return new
            {
                type = "array",
                description =
                    "A list of the column number formats, each item specified as tableName.Field : format key value pairs, where format is an Excel number format specification string, or empty list if no formatting specified, do not return Null.",
                items = new
                {
                    type = "object",
                    properties = new
                    {
                        field = new
                        {
                            type = "string",
                            description =
                                "The field which number formatting will be applied to. Includes tablename and field joined by a period (tableName.field)"
                        },
                        format = new
                        {
                            type = "string",
                            description =
                                "The number format type which will be applied to the selected field, where the format is an Excel number format specification string, or empty if no formatting specified"
                        }
                    }
                }
            };
        }
    }
}
