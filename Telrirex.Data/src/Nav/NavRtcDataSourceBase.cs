/*
 * Supplies the shared NAV logic that works from table metadata XML: it reads keys, field
 * relations, calculation formulas, drill-down page ids and metadata deltas from elements in the
 * MetaObjects namespace, and it builds drill-down URLs for the web or role-tailored client. Calc
 * fields are handled around an ordinary query: TryGetCalcFields and TryGetCalcFilterFields swap
 * them for the primary key and the fields their text references, recording positions in a shared
 * field-to-index dictionary through AddFieldIndex. For each returned record, CalcFiltersMatch and
 * ProcessCalcFieldRecord compute calc values through CalcFieldDelegate using that dictionary, and
 * GetSortKey reads sort values by the same indexes. Filters that are not plain literals are
 * checked by putting the value into a one-row DataTable and running the filter as a
 * DataTable.Select expression.
 */
using System;
using System.Net;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Resources;
using System.Data;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.Nav.Resources;
using Telrirex.Data.Ado;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// Provides basic functionality for working with NAV databases.
    /// </summary>
    internal abstract class NavRtcDataSourceBase : NavDataSource
    {
        /// <summary>
        /// Every metadata element lookup in this class qualifies its names with this namespace, so
        /// elements written in any other namespace are not found by Element or Elements.
        /// </summary>
        protected static readonly XNamespace MetadataNamespace = "urn:schemas-microsoft-com:dynamics:NAV:MetaObjects";
        protected static readonly XNamespace XLIFFMetadataNamespace = "urn:oasis:names:tc:xliff:document:1.2";       

        protected const string MetaTableElementName = "MetaTable";
        protected const string EnumElementName = "Enum";
        protected const string XmlFieldsElement = "Fields";
        protected const string XmlFieldElement = "Field";
        protected const string XmlFieldIdAttribute = "ID";
        protected const string XmlNameAttribute = "Name";
        protected const string XmlCalculationFormulaElement = "CalculationFormula";
        protected const string DefaultTenantId = "default";
        private const string XmlFiltersElement = "Filters";
        private const string XmlTableRelationsElement = "TableRelations";
        private const string XmlTableRelationsTableNameAttribute = "TableName";
        private const string XmlTableRelationsFieldIdAttribute = "FieldID";
        private const string XmlFilterTypeAttribute = "FilterType";
        private const string XmlFilterValueAttribute = "FilterValue";

        protected delegate bool TryProcessRecordDelegate<T>(
            List<object> record,
            IList<T> result,
            bool canUniquify,
            out T processedRecord);

        protected const string XLIFFMetaTableElementName = "xliff";
        protected const string XLIFFMetaTableFileName = "file";
        protected const string XLIFFTransUnit = "trans-unit";
        protected const string XLIFFSource = "source";
        protected const string XLIFFTarget = "target";
        protected const string XLIFFTargetLanguageAttribute = "target-language";
        protected const string XLIFFTargetLanguageOriginal = "original";
        protected const string XLIFFIdAttribute = "id";
        protected const string XLIFFTable = "Table";
        protected const string XLIFFField = "Field";
        protected const string XLIFFProperty = "Property";
        protected const string XLIFFENU = "ENU";
        protected const string XLIFFEnumExtension = "EnumExtension";
        protected const string XLIFFEnumValue = "EnumValue";
        protected const string XLIFFEnumProperty = "Property";

        protected const string XmlValuesElement = "Values";
        protected const string Value = "Value";

        /// <summary>
        /// Upper bound handed to BuildFilterString when ConvertSpecialDrilldownFilters joins the
        /// primary key values of all matching records into one filter for the drill-down URL.
        /// </summary>
        private const Int32 MaxRtcDrilldownFilterLength = 1024;
       

        protected NavRtcDataSourceBase(NavDataSourceInfoBase info)
            : base(info)
        {
        }

        /// <summary>
        /// Decides whether one field value satisfies a filter by calling the base overload with the
        /// table and field numbers and a callback. The callback puts the value into a one-row,
        /// one-column DataTable typed for the NAV field, lets SqlWhereTerm turn the filter text
        /// into a DataTable expression against a throwaway schema of the same shape, and reports a
        /// match when Select returns the row. CalcFiltersMatch calls this after
        /// TryMatchLiteralCalcFilter could not decide.
        /// </summary>
        protected virtual bool CalcFilterMatches(NavTableInfo table, NavFieldInfo field, object fieldValue, object filterValue)
        {
            int tableNo = table.Number;
            int fieldNo = field.Number;
            return CalcFilterMatches(tableNo, fieldNo, fieldValue, field, Convert.ToString(filterValue),
                (tableNumber, fieldNumber, val, filterValueString) =>
                {
                    NavFieldType type = field.Type;
                    // For a calc field, the type of the field the schema holds under the numbers
                    // passed into the callback is used instead, and that type drives both the
                    // DataTable column and the filter schema.
                    if (field.Class == NavFieldClass.CalcField)
                    {
                        type = NavSchema.Tables[tableNumber].NavFields[fieldNumber].Type;
                    }
                    // The table name and the column name "Column" must equal those
                    // GetDataTableSchema registers, because the cast below looks the table up by
                    // XLIFFTable and the filter is keyed by "Column".
                    DataTable dt = new DataTable(XLIFFTable);
                    dt.Columns.Add("Column", GetDotNetType(type));

                    if (type == NavFieldType.Date || type == NavFieldType.DateTime)
                    {
                        // The empty string cannot be stored in a DateTime column, so it is turned
                        // into null before the row is added.
                        if (val == (object)string.Empty)
                        {
                            val = null;
                        }
                    }
                    else if (type == NavFieldType.Decimal)
                    {
                        // Blank or whitespace text skips the normalization, since
                        // Convert.ToDecimal would throw on it; such text then reaches Rows.Add
                        // unchanged.
                        if (!string.IsNullOrEmpty(val.ToString()) && !string.IsNullOrWhiteSpace(val.ToString()))
                        {
                            // The value is normalized to invariant text with up to six decimals,
                            // then parsed back with the invariant culture. For example, 1.5
                            // becomes "1.5" and parses back as 1.5; if parsing fails, val keeps
                            // its original value.
                            if (decimal.TryParse(Convert.ToDecimal(val, CultureInfo.InvariantCulture).ToString("0.######", CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decval))
                            {
                                val = decval;
                            }
                        }
                    }
                    // Rows.Add converts val to the column's .NET type; when it cannot, DataTable
                    // raises ArgumentException, which is rethrown as
                    // InvalidCalcFieldValueException carrying the value text and the NAV type
                    // name. For example, the text "abc" for a Decimal field ends here.
                    try
                    {
                        dt.Rows.Add(val);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new InvalidCalcFieldValueException(Convert.ToString(val), type.ToString(), ex);
                    }

                    // The schema describes the same one-column table with the matching ADO type
                    // and DataTable literal syntax, so the where-term produced from it can go
                    // straight into DataTable.Select. The empty ArrayFilterCollection means only
                    // the single string filter on "Column" is translated.
                    AdoDataSourceSchema tempSchema = GetDataTableSchema(type);
                    SqlWhereTerm term = new SqlWhereTerm(tempSchema);
                    StringFilterCollection filters = new StringFilterCollection();
                    filters.Add("Column", filterValueString);
                    string filter = term.Build((AdoTableInfo)tempSchema.Tables[XLIFFTable], filters, new ArrayFilterCollection());
                    // With exactly one row in the table, any non-empty result means the value
                    // passes the filter.
                    return dt.Select(filter).Length > 0;
                }, null);
        }

        /// <summary>
        /// For Date fields a leading closing-date prefix is cut off before the schema parses the
        /// text, so a closing date parses to the same value as the plain date and the closing
        /// marker is not kept in the result. Other field types pass the text through unchanged.
        /// </summary>
        protected override object ParseFieldValue(FieldInfo field, string value)
        {
            if (((NavFieldInfo)field).Type == NavFieldType.Date &&
                value.StartsWith(FilterParser.ClosingDatePrefix))
            {
                value = value.Substring(FilterParser.ClosingDatePrefix.Length);
            }
            return Schema.ParseFieldValue(field, value);
        }

        protected override IEnumerator<string> LoadPrimaryKey(int tableNumber)
        {
            // The table number is looked up as text; the first key's field numbers are handed back
            // as strings in key order.
            NavTableInfo table = (NavTableInfo)FindTable(tableNumber.ToString());
            if (table.Keys.Any())
            {
                // return the fields of the first key in the table which is the primary key
                return table.Keys[0].FieldNumbers.Select(fieldId => fieldId.ToString()).GetEnumerator();
            }
            // A table without any keys yields an empty enumerator rather than null.
            return new List<string>().GetEnumerator();
        }

        /// <summary>
        /// Reuses the base conversion and rejects the whole link set with
        /// CalcFieldInLinkFieldNotSupportedException if any of its link fields is a calc field;
        /// otherwise the base result is returned as it came.
        /// </summary>
        protected override IEnumerable<NavLinkField> ConvertLinkFields(LinkFilterInfo linkFilterInfo, NavTableInfo linkTable)
        {
            IEnumerable<NavLinkField> navLinkFields = base.ConvertLinkFields(linkFilterInfo, linkTable);

            return
                navLinkFields.Any(
                    linkField =>
                    linkField.Field.Class == NavFieldClass.CalcField)
                    ? throw new CalcFieldInLinkFieldNotSupportedException()
                    : navLinkFields;
        }

        /// <summary>
        /// Parses the filter only for the passthrough flag the parser reports through its out
        /// parameter; that flag alone is the answer, and the parsed filter itself is discarded.
        /// </summary>
        protected override bool FilterMatchesBlanks(NavTableInfo table, NavFieldInfo field, string filter)
        {
            bool isPassthroughFilter;
            FilterParser.Parse(new NavFilterInfo<string>(field, filter), out isPassthroughFilter);
            return isPassthroughFilter;
        }

        /// <summary>
        /// Splits a multi-language caption string into a map from three-letter language code to
        /// caption. Each entry is a code, '=', and either one or more double-quoted runs or
        /// unquoted text up to the next ';', so a quoted caption may hold ';'. For example,
        /// ENU=Customer;DEU=Kunde gives ENU to Customer and DEU to Kunde. When a code appears
        /// twice, the first caption is kept and the duplicate is only logged. UpdateCaptionValue
        /// relies on this map to merge a single language.
        /// </summary>
        public static Dictionary<string, string> ParseCaptionML(string captionMl)
        {
            Dictionary<string, string> captionTranslations = new Dictionary<string, string>();
            foreach (Match match in GartaDex.Regex.Matches(captionMl, "(?<languageCode>[a-zA-Z]{3})=(?<caption>(\"[^\"]+\")+|[^\"][^;]+);?"))
            {
                string languageCode = match.Groups["languageCode"].Value;
                string caption = match.Groups["caption"].Value.Unquote("\"");
                if (!captionTranslations.ContainsKey(languageCode))
                {
                    captionTranslations.Add(languageCode, caption);
                }
                else
                {
                    JetLogger.Instance.Log(() => "Duplicate caption found for language code " + languageCode + ": " + captionMl);
                }
            }
            return captionTranslations;
        }

        /// <summary>
        /// Builds a NavFieldDetails for every Field child of the table element's Fields element
        /// whose ID attribute parses as an integer and names a field already in the table schema;
        /// other Field elements are skipped. Each details object gets its table relations and calc
        /// formula before being added to the event args. The table element must contain a Fields
        /// element and each Field must carry an ID attribute, as both are dereferenced without a
        /// null check.
        /// </summary>
        protected void LoadFieldDetails(LoadTableDetailsEventArgs eventArgs, XElement tableElement, NavTableInfo table)
        {
            foreach (var fieldElement in tableElement.Element(MetadataNamespace + XmlFieldsElement).Elements(MetadataNamespace + XmlFieldElement))
            {
                if (int.TryParse(fieldElement.Attribute(XmlFieldIdAttribute).Value, out int fieldNo) &&
                    table.NavFields.TryGetSchemaObject(fieldNo, out NavFieldInfo fieldInfo))
                {
                    NavFieldDetails fieldDetails = new NavFieldDetails(fieldInfo.Number, fieldInfo.Name);
                    LoadTableRelations(eventArgs, fieldElement, fieldDetails, table);
                    LoadCalcFormula(fieldElement, fieldDetails, table);

                    try
                    {
                        eventArgs.FieldDetails.Add(fieldDetails);
                        // The handler is attached only after Add succeeds, so a details object
                        // dropped as a duplicate below never receives LoadRelatedField.
                        fieldDetails.TableRelations.LoadTableRelatedField += LoadRelatedField;
                    }
                    catch (ArgumentException)
                    {
                        // In this case, there is a problem with the schema. There are two fields with the same ID? The relationship information is lost, but the schema is
                        // not critically damaged.
                        eventArgs.FieldDetails.TryFindField(fieldDetails.Name, out NavFieldDetails eventArgsFieldDetails);
                        // The earlier entry is looked up by name; when its hash code equals the
                        // new object's, a warning with the field's XML is logged and loading
                        // continues, otherwise the ArgumentException is rethrown to the caller.
                        if (fieldDetails.GetHashCode() == eventArgsFieldDetails.GetHashCode())
                        {
                            JetLogger.Instance.Log(() => string.Format("Warning: Duplicate field defined for field '{0}' XML: {1}", fieldDetails.Name, fieldElement));
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the drill-down target from the table element's attributes, trying DrillDownFormID
        /// first, then LookupFormID, then DrillDownPageID; the first one present whose text parses
        /// as an integer wins. For example, DrillDownFormID="x" with LookupFormID="21" gives 21.
        /// When none yields a number, 0 is returned; BuildNavRtcQueryString only builds a URL when
        /// a table's DrilldownPageId is above zero.
        /// </summary>
        protected int GetDrilldownPageId(XElement tableElement)
        {
            XAttribute drillDownFormIdAttribute = tableElement.Attribute("DrillDownFormID");
            XAttribute lookupFormIdAttribute = tableElement.Attribute("LookupFormID");
            XAttribute drillDownPageIdAttribute = tableElement.Attribute("DrillDownPageID");

            int drillDownFormId;
            int lookupFormId;
            if (drillDownFormIdAttribute != null && int.TryParse(drillDownFormIdAttribute.Value, out drillDownFormId))
            {
                return drillDownFormId;
            }

            if (lookupFormIdAttribute != null && int.TryParse(lookupFormIdAttribute.Value, out lookupFormId))
            {
                return lookupFormId;
            }

            int drillDownPageId;
            if (drillDownPageIdAttribute != null && int.TryParse(drillDownPageIdAttribute.Value, out drillDownPageId))
            {
                return drillDownPageId;
            }

            return 0;
        }

        /// <summary>
        /// Chooses which accounting period table and fields the caller should query. When the
        /// schema has table 10560 and a KeyCount query built for "50" returns 0, the
        /// AccountingPeriodGB fields are used, with PeriodType and PeriodStart as key and
        /// PeriodType filtered to "4"; otherwise table 50 is used with StartingDate as key and
        /// NewFiscalYear as filter. The count query only runs after the table lookup succeeds,
        /// because &amp;&amp; short-circuits.
        /// </summary>
        protected void LoadAccountingPeriodQueryArguments(out NavTableInfo accountingPeriodTable, out IEnumerable<NavFieldInfo> primaryKeyFields, out NavFieldInfo startingDateField, out NavFieldInfo filterField, out string filterValue)
        {
            QueryInfo query = new QueryInfo(QueryTypes.KeyCount, 50.ToString());
            if (NavSchema.Tables.TryGetSchemaObject(10560, out accountingPeriodTable)
                && (int)ExecuteQuery(query) == 0)
            {
                primaryKeyFields = new[] { NavTables.AccountingPeriodGB.NavFields.PeriodType, NavTables.AccountingPeriodGB.NavFields.PeriodStart };
                startingDateField = NavTables.AccountingPeriodGB.NavFields.PeriodStart;
                filterField = NavTables.AccountingPeriodGB.NavFields.PeriodType;
                filterValue = "4";
            }
            else
            {
                // Reached also when table 10560 was found but the count was not 0; the out value
                // set by TryGetSchemaObject is overwritten here.
                accountingPeriodTable = NavSchema.Tables[50];
                primaryKeyFields = new[] { NavTables.AccountingPeriod.NavFields.StartingDate };
                startingDateField = NavTables.AccountingPeriod.NavFields.StartingDate;
                filterField = NavTables.AccountingPeriod.NavFields.NewFiscalYear;
                filterValue = "1"; // true
            }
        }

        /// <summary>
        /// Returns a drill-down URL for the table behind the query, or an empty string when that
        /// table has no positive drill-down page id. RoleTailoredClient gets an RTC URL built from
        /// rtcPort and rtcInstance; every other drill-down type gets a web client URL built from
        /// webClientPort, webClientInstance and useSsl. Both carry the current company, the page
        /// id, the filters from GetDrillDownFilters and the tenant from GetTenantId.
        /// </summary>
        protected string BuildNavRtcQueryString(IQuery query, NavDrilldownType drilldownType, string drilldownServer, string rtcInstance, int rtcPort, 
                                                string webClientInstance, int webClientPort, bool useSsl, string webClientDrilldownRegionFormat)
        {
            // Only the empty string is rejected here, with DrilldownServerUndefinedException,
            // before any schema lookup.
            if (drilldownServer == string.Empty)
            {
                throw new DrilldownServerUndefinedException();
            }

            // A single-record drill-down names its table through the record key; every other query
            // type must implement ITableQuery, or the cast throws.
            string tableName = (query.QueryType == QueryTypes.DrilldownSingleRecord) ? query.Key.Table : ((ITableQuery)query).Table;
            NavTableInfo table = (NavTableInfo)NavSchema.Tables[tableName];
            int drillDownPageId = table.DrilldownPageId;
            var filterSet = CreateFilterSet(table, query);     

            if (drillDownPageId > 0)
            {
                IEnumerable<NavFilterInfo<string>> navFilterInfos = GetDrillDownFilters(drilldownType, filterSet, query, table, webClientDrilldownRegionFormat);

                if (drilldownType != NavDrilldownType.RoleTailoredClient)
                {
                    return NavWebServiceDrilldownUrlBuilder.BuildWebDrilldownUrl(drilldownServer, webClientPort, webClientInstance, useSsl, CurrentCompany, drillDownPageId, table, navFilterInfos, GetTenantId());
                }
                else
                {
                    return NavWebServiceDrilldownUrlBuilder.BuildRTCDrilldownUrl(drilldownServer, rtcPort, rtcInstance, CurrentCompany, drillDownPageId, table, navFilterInfos, GetTenantId());
                }

            }

            return string.Empty;
        }

        /// <summary>
        /// Web client drill-downs whose filter set has no special filters and no Date flow filter
        /// use the set's string filters directly, parsed with the region format culture. Everything
        /// else goes through GetQueryStringFilters, which builds a fresh filter set and may run a
        /// query; there a web client also loses its Date and DateTime flow filters.
        /// </summary>
        private IEnumerable<NavFilterInfo<string>> GetDrillDownFilters(NavDrilldownType drilldownType, FilterSet filterSet, IQuery query, NavTableInfo table, string webClientDrilldownRegionFormat)
        {
            var isFlowFilterDate = filterSet.FilterFields.Exists(f => f.Type == NavFieldType.Date && f.Class == NavFieldClass.FlowFilter);
            if (drilldownType == NavDrilldownType.WebClient && !filterSet.HasSpecialFilters && !isFlowFilterDate)
            {
                CultureInfo cultureInfo = GetCultureInfo(drilldownType, webClientDrilldownRegionFormat);
                ParseFilters(filterSet.StringFilters, null, cultureInfo, false, true);

                return filterSet.StringFilters;
            }

            return GetQueryStringFilters(query, table, drilldownType, webClientDrilldownRegionFormat);
        }

        /// <summary>
        /// The base returns no tenant; the value is passed unchanged to both URL builders, and the
        /// method is virtual so a derived class can supply one.
        /// </summary>
        protected virtual string GetTenantId()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns true only when the table element has a Keys element with at least one Key child;
        /// keys then holds whatever LoadKeys could load from them, which may be fewer than the
        /// child count. On false, keys is an empty array, never null.
        /// </summary>
        protected bool TryLoadKeysFromMetadataObject(NavTableInfo table, XElement tableElement, out NavKey[] keys)
        {
            keys = Array.Empty<NavKey>();

            var keysElement = tableElement.Element(MetadataNamespace + "Keys");

            if (keysElement != null)
            {
                var keysChildElements = keysElement.Elements(MetadataNamespace + "Key").ToArray();

                if (keysChildElements.Length > 0)
                {
                    keys = LoadKeys(table, keysChildElements);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a query that returns the value of a specified <paramref name="field"/> in a specified <paramref name="table"/>. 
        /// The <paramref name="keyFilters"/> parameter must specify the fields and values matching the primary key fields of the table.
        /// </summary>
        protected QueryInfo CreateFieldQuery(string table, string field, StringFilterCollection keyFilters, StringFilterCollection flowFilters)
        {
            // Each key filter value is rewritten in place: parsed by the schema and reformatted
            // with FormatKeyField, and for Date fields the closing-date prefix is split off before
            // parsing and put back afterwards. The caller's collection is therefore already
            // changed if the count check below throws.
            NavTableInfo navTableInfo = (NavTableInfo)FindTable(table);

            NavFieldInfo navFieldInfo = FindField(navTableInfo, field);

            foreach (StringFilterPair filter in keyFilters)
            {
                NavFieldInfo filterNavFieldInfo = FindField(navTableInfo, filter.Field);
                string dateClosingPrefix = string.Empty;
                string value = filter.Value;
                if (filterNavFieldInfo.Type == NavFieldType.Date)
                {
                    dateClosingPrefix = FilterParser.ParseClosingDatePrefix(ref value);
                }
                object fieldValue = Schema.ParseFieldValue(filterNavFieldInfo, value);
                value = FormatKeyField(filterNavFieldInfo, fieldValue);
                if (filterNavFieldInfo.Type == NavFieldType.Date && !string.IsNullOrEmpty(dateClosingPrefix))
                {
                    value = dateClosingPrefix + value;
                }
                filter.Value = value;
            }

            NavKey recordKey = navTableInfo.PrimaryKey;

            // Key filters are matched to primary key fields by position, not by name, so they must
            // come in primary key order with exactly one per key field; any other count throws
            // CorruptRecordKeyException.
            if (recordKey.Fields.Count != keyFilters.Count)
            {
                throw new CorruptRecordKeyException();
            }

            QueryInfo outputQuery = new QueryInfo(QueryTypes.SingleValue, navTableInfo.Name, field) { RequireBinaryData = false };
            for (int i = 0; i < recordKey.Fields.Count; i++)
            {
                string value = keyFilters[i].Value;

                // Text key values get an "@@" prefix and empty non-text values become "@@" alone;
                // for example, a text key "10000" is sent as "@@10000" and an empty Integer key as
                // "@@". TryMatchLiteralCalcFilter likewise treats "@@" like '' as an empty value.
                if (NavSchema.FieldIsText(recordKey.Fields[i]))
                {
                    value = "@@" + value;
                }
                else if (string.IsNullOrEmpty(value))
                {
                    value = "@@";
                }

                outputQuery.StringFilters.Add(recordKey.Fields[i].Name, value);
            }

            // Flow filters are copied only when the requested field is a FlowField, and only those
            // whose field is of class FlowFilter; all other entries in flowFilters are dropped.
            if (navFieldInfo.Class == NavFieldClass.FlowField)
            {
                foreach (StringFilterPair flowFilter in flowFilters)
                {
                    if (FindField(navTableInfo, flowFilter.Field).Class == NavFieldClass.FlowFilter)
                    {
                        outputQuery.StringFilters.Add(flowFilter.Field, flowFilter.Value);
                    }
                }
            }

            return outputQuery;
        }

        /// <summary>
        /// This method filters out Calc Fields from the query field set a
        /// nd queries the corresponding non calc fields instead.
        /// </summary>
        protected bool TryGetCalcFields(NavTableInfo table, List<NavFieldInfo> queryFields, Dictionary<NavFieldInfo, int> fieldIndexes)
        {
            // Walks the list backwards so that RemoveAt does not shift entries that have not been
            // visited yet; calcFields therefore ends up in reverse order.
            List<NavFieldInfo> calcFields = new List<NavFieldInfo>();
            for (int i = queryFields.Count - 1; i >= 0; i--)
            {
                var field = queryFields[i];
                if (field.Class == NavFieldClass.CalcField)
                {
                    queryFields.RemoveAt(i);
                    calcFields.Add(field);
                }
            }

            // if we actually removed a calc field, we need to add the primary key
            // fields as well.
            if (calcFields.Count > 0)
            {
                // The primary key fields are added, or their existing positions recorded in
                // fieldIndexes, followed by each field ParseCalcField finds in a removed calc
                // field's name. For example, queryFields [No, Balance(calc), Name] becomes [No,
                // Name], No is recorded at index 0, and a field found for Balance is appended at
                // index 2. A null PrimaryKey skips the key step without failing.
                table.PrimaryKey?.Fields
                                .ForEach(keyField => AddFieldIndex(queryFields, fieldIndexes, keyField));
                // add the calc fields individually instead

                foreach (NavFieldInfo calcField in calcFields)
                {
                    ParseCalcField(table, calcField.Name)
                        .ForEach(calcFieldField => AddFieldIndex(queryFields, fieldIndexes, calcFieldField));
                }
            }

            return calcFields.Count > 0;
        }

        protected bool TryGetCalcFilterFields(NavTableInfo table, List<NavFilterInfo<string>> calcFilters, List<NavFieldInfo> queryFields, Dictionary<NavFieldInfo, int> fieldIndexes)
        {
            // For any calc filter, the primary key fields are registered first so a RecordKey can
            // be built per record. A non-calc filter field is registered directly, a calc field is
            // replaced by the fields ParseCalcField finds in its name, and a filter value starting
            // with '=' is an expression whose referenced fields are registered too, since
            // CalcFiltersMatch evaluates it per record.
            if (calcFilters.Count > 0)
            {
                // we need to add the primary key
                // fields for calc filter evaluation.
                table.PrimaryKey.Fields
                                .ForEach(keyField => AddFieldIndex(queryFields, fieldIndexes, keyField));

                foreach (NavFilterInfo<string> calcFilter in calcFilters)
                {
                    if (calcFilter.Field.Class != NavFieldClass.CalcField)
                    {
                        AddFieldIndex(queryFields, fieldIndexes, calcFilter.Field);
                    }
                    else
                    {
                        // add the calc fields individually instead
                        ParseCalcField(table, calcFilter.Field.Name)
                            .ForEach(calcFilterField => AddFieldIndex(queryFields, fieldIndexes, calcFilterField));
                    }

                    if (calcFilter.Value.StartsWith("="))
                    {
                        ParseCalcField(table, calcFilter.Value)
                            .ForEach(calcFilterField => AddFieldIndex(queryFields, fieldIndexes, calcFilterField));
                    }
                }
            }

            return calcFilters.Count > 0;
        }

        /// <summary>
        /// Yields the table fields named in NF(...) references inside the text, with NF matched
        /// case-insensitively. The pattern expects digits or quotes, one further character, then
        /// the quoted field name, as in NF(1,"Amount"), which yields the field named Amount. A name
        /// is yielded only when the table has a field of that name, the field is not binary, and
        /// CanPrefetchCalcField allows it. As an iterator, nothing is matched until the result is
        /// enumerated.
        /// </summary>
        protected IEnumerable<NavFieldInfo> ParseCalcField(NavTableInfo table, string calcField)
        {
            foreach (Match match in GartaDex.Regex.Matches(calcField, @"[nN][fF]\(([""]|[0-9])*.{1}[""](?<fieldName>[^""]+)[""]\)"))
            {
                string fieldName = match.Groups["fieldName"].Value;
                NavFieldInfo field;

                if (!string.IsNullOrEmpty(fieldName) && table.NavFields.TryGetSchemaObject(fieldName, out field) && !NavSchema.FieldIsBinary(field) && CanPrefetchCalcField(field))
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// Returns true only when the record passes every calc filter. A RecordKey is built from
        /// the values at the registered indexes; Dictionary Keys and Values enumerate in the same
        /// order, so fields and values pair up by position. Each filter first tries the literal
        /// shortcut and falls back to the DataTable evaluation in CalcFilterMatches. Evaluating a
        /// calc filter field appends its computed value to record.
        /// </summary>
        protected bool CalcFiltersMatch(NavTableInfo table, IEnumerable<NavFilterInfo<string>> calcFilters, Dictionary<NavFieldInfo, int> calcFieldIndexes, List<object> record)
        {
            List<object> values = new List<object>(calcFieldIndexes.Values.Where(index => index < record.Count).Select(index => record[index]));
            RecordKey key = BuildRecordKey(table, new List<NavFieldInfo>(calcFieldIndexes.Keys), values);

            foreach (NavFilterInfo<string> calcFilter in calcFilters)
            {
                object val = GetCalcFilterFieldValue(calcFilter, calcFieldIndexes, key, record);
                object filter = calcFilter.Value;
                // A filter value beginning with '=' is an expression computed for this record
                // through CalcFieldDelegate with the same key; a result that is not IComparable
                // becomes null.
                if (calcFilter.Value.StartsWith("="))
                {
                    filter = CalcFieldDelegate(calcFilter.Value, key) as IComparable;
                }

                bool isMatch;
                if (TryMatchLiteralCalcFilter(calcFilter.Field, val, filter, out isMatch))
                {
                    if (isMatch)
                    {
                        continue; // continue with next filter
                    }
                    return false; // move on to next record
                }

                if (!CalcFilterMatches(table, calcFilter.Field, val, filter))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Computes each calc field in the requested field list and inserts its value into record
        /// at the position that field occupies, shifting later values right. actualFieldIndex
        /// tracks that position: it advances for every field except a FormulaField when the record
        /// carries no formula values and a FlowFilter when it carries no flow filter values. For
        /// example, fields [No, Balance(calc), Name] with record [N1, abc] becomes [N1, balance,
        /// abc]. CalcFieldDelegate must be set before calling.
        /// </summary>
        protected void ProcessCalcFieldRecord(NavTableInfo table, List<NavFieldInfo> fields, Dictionary<NavFieldInfo, int> calcFieldIndexes, List<object> record, bool recordContainsFlowFilterValues, bool recordContainsFormulaValues=false)
        {
            if (this.CalcFieldDelegate == null)
            {
                throw new InvalidOperationException("The CalcFieldDelegate property must be set in order to use CalcFields.");
            }

            // Key values are read once, before any insertion, so the indexes in calcFieldIndexes
            // still point at the right values; the same key is used for every calc field of the
            // record.
            List<object> keyValues = calcFieldIndexes.Select(calcFieldIndex => record[calcFieldIndex.Value]).ToList();

            int actualFieldIndex = 0;
            for (int fieldIndex = 0; fieldIndex < fields.Count; fieldIndex++)
            {
                NavFieldInfo field = fields[fieldIndex];

                if (field.Class == NavFieldClass.CalcField)
                {
                    List<NavFieldInfo> calcFields = new List<NavFieldInfo>(calcFieldIndexes.Keys);
                    RecordKey key = BuildRecordKey(table, calcFields, keyValues);
                    object value = this.CalcFieldDelegate(field.Name, key);
                    // An array result cannot occupy one record slot, so it is rejected with
                    // ArrayFilterNotSupportedException.
                    if (value is Array)
                    {
                        throw new ArrayFilterNotSupportedException();
                    }
                    record.Insert(actualFieldIndex, value);

                }
                if (!((field.Class == NavFieldClass.FormulaField) && !recordContainsFormulaValues ||
                    (field.Class == NavFieldClass.FlowFilter) && !recordContainsFlowFilterValues))
                {
                    actualFieldIndex++;
                }
            }
        }
        /// <summary>
        /// Appends each sort field not yet in queryFields and stores in its sort info the field's
        /// position in the list, which GetSortKey later reads. A sort field already present keeps
        /// its existing position. Returns true when at least one field was appended.
        /// </summary>
        protected bool AppendSortFieldsToQuery(List<NavSortInfo> sortFields, List<NavFieldInfo> queryFields)
        {
            bool fieldsAppended = false;
            sortFields.ForEach(sortField =>
            {
                if (!queryFields.Contains(sortField.Field))
                {
                    queryFields.Add(sortField.Field);
                    fieldsAppended = true;
                }
                sortField.FieldIndex = queryFields.IndexOf(sortField.Field);
            });
            return fieldsAppended;
        }

        /// <summary>
        /// Collects one comparable value per sort field from the record into a NavSortKey, in the
        /// order the sort fields are given. Calc fields registered in calcFieldIndexes are read
        /// from that index instead of FieldIndex, which also reaches values GetCalcFilterFieldValue
        /// appended. A value that is null or not IComparable throws InvalidSortFieldException with
        /// the field caption.
        /// </summary>
        protected NavSortKey GetSortKey(IEnumerable<NavSortInfo> sortFields, List<object> record, Dictionary<NavFieldInfo, int> calcFieldIndexes)
        {
            NavSortKey sort = new NavSortKey(true, false);
            foreach (NavSortInfo sortInfo in sortFields)
            {
                int index = sortInfo.FieldIndex;
                if (sortInfo.Field.Class == NavFieldClass.CalcField && calcFieldIndexes.ContainsKey(sortInfo.Field))
                {
                    index = calcFieldIndexes[sortInfo.Field];
                }
                if ((sortInfo.Field.Type == NavFieldType.BLOB) ||
                    (sortInfo.Field.Type == NavFieldType.Media) ||
                    (sortInfo.Field.Type == NavFieldType.MediaSet))
                {
                    return sort; // we cannot sort binary data, skip it
                }

                IComparable sortValue = record[index] as IComparable;
                if (sortValue == null)
                {
                    throw new InvalidSortFieldException(sortInfo.Field.Caption);
                }
                // A Date value that is text with the closing-date prefix and a parsable date
                // becomes that day at 23:59:59, so it orders after any other DateTime on the same
                // day; if the date does not parse, the text is used as is.
                if (sortInfo.Field.Type == NavFieldType.Date)
                {
                    string dateValue = sortValue as string;
                    DateTime parsedValue;
                    if (dateValue != null && dateValue.StartsWith(FilterParser.ClosingDatePrefix))
                    {
                        if (DateUtility.TryParseDate(dateValue.Substring(FilterParser.ClosingDatePrefix.Length), out parsedValue))
                        {
                            sortValue = parsedValue.Add(new TimeSpan(23, 59, 59));
                        }
                    }
                }

                sort.AddValue(sortInfo, sortValue);

            }
            return sort;
        }

        /// <summary>
        /// Pairs fields and values by position and stops at the shorter list, so surplus fields or
        /// values are ignored rather than failing. The key is tagged with the data source name, the
        /// current company and the table number as text.
        /// </summary>
        protected RecordKey BuildRecordKey(NavTableInfo table, List<NavFieldInfo> fields, IList<object> recordValues)
        {
            int numberOfItems = Math.Min(fields.Count, recordValues.Count);

            RecordKey result = new RecordKey(Info.Name, CurrentCompany, table.Number.ToString());
            for (int i = 0; i < numberOfItems; i++)
            {
                result.Fields.Add(BuildRecordKeyField(fields[i], recordValues[i]));
            }
            return result;
        }

        /// <summary>
        /// Turns a summed value into a decimal: int, long, decimal and double go through
        /// Convert.ToDecimal, text is parsed with decimal.TryParse under the current culture and
        /// throws InvalidSumFieldException when it does not parse, and null or any other type gives
        /// zero. For example, "12.5" gives 12.5 where '.' is the decimal separator.
        /// </summary>
        protected decimal ConvertSumValue(object value, string fieldName)
        {
            if (value is int || value is long || value is decimal || value is double)
            {
                return Convert.ToDecimal(value);
            }
            string strValue = value as string;
            if (strValue != null)
            {
                decimal sum;
                if (!decimal.TryParse(strValue, out sum))
                {
                    throw new InvalidSumFieldException(fieldName);
                }
                return sum;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Turns a dimension field into a dimension link filter built with the filter value "*",
        /// then maps linkFieldId onto the relation's value field so the dimension value is read
        /// through that filter.
        /// </summary>
        protected NavLinkFilter ConvertDimField(NavTableInfo table, string dimCode, string linkFieldId)
        {
            // Field is dimension, so create filter instead
            NavLinkFilter linkFilter = ConvertDimFilter(table, dimCode, "*", true);

            // Then add that filter to current query and add select that dim from the filter
            linkFilter.Fields.Add(new NavLinkField(linkFieldId, linkFilter.DimRelation.ValueField));
            return linkFilter;
        }

        /// <summary>
        /// Replaces every Dimension-class link field with a nested link filter from ConvertDimField
        /// and then recurses into the nested links, including those just added. The converted link
        /// fields are gathered first and removed after the inner loop, since removing them while
        /// foreach walks linkFilter.Fields would break that enumeration.
        /// </summary>
        protected void ConvertDimLinkFields(IEnumerable<NavLinkFilter> linkFilters)
        {
            foreach (NavLinkFilter linkFilter in linkFilters)
            {
                List<NavLinkField> dimLinkFields = new List<NavLinkField>();
                foreach (NavLinkField linkField in linkFilter.Fields)
                {
                    if (linkField.Field.Class == NavFieldClass.Dimension)
                    {
                        NavLinkFilter newLinkFilter = ConvertDimField(NavSchema.Tables[linkFilter.TableId], linkField.Field.Name, linkField.Id);
                        linkFilter.NestedLinks.Add(newLinkFilter);
                        dimLinkFields.Add(linkField);
                    }
                }
                dimLinkFields.ForEach(dimLinkField => linkFilter.Fields.Remove(dimLinkField));

                if (linkFilter.NestedLinks != null)
                {
                    ConvertDimLinkFields(linkFilter.NestedLinks);
                }
            }
        }

        /// <summary>
        /// The base allows every field; ParseCalcField drops fields for which this returns false,
        /// so they are not added to the query for calc evaluation.
        /// </summary>
        protected virtual bool CanPrefetchCalcField(NavFieldInfo field)
        {
            return true;
        }

        /// <summary>
        /// Tries to settle a calc filter without DataTable evaluation; the return value tells
        /// whether it decided, and isMatch holds the decision. It decides when both values are null
        /// (match), when the filter is a wildcard (match), and when the filter is a single literal
        /// for an Option field, a Code or OemCode field, or a value of the same runtime type as the
        /// field value. Other cases, including only one side being null, return false so
        /// CalcFilterMatches is used.
        /// </summary>
        protected bool TryMatchLiteralCalcFilter(NavFieldInfo field, object fieldValue, object filterValue, out bool isMatch)
        {
            if (filterValue == null && fieldValue == null)
            {
                return isMatch = true;
            }
            if ((filterValue == null) ^ (fieldValue == null))
            {
                return isMatch = false;
            }

            string filterString = Convert.ToString(filterValue);
            if (filterString.IsWildcardFilter())
            {
                return isMatch = true;
            }

            // Both '' and "@@" stand for an empty value and are compared as string.Empty.
            if (filterString == "''" || filterString == "@@")
            {
                filterValue = string.Empty;
            }
            else
                if (field.Class == NavFieldClass.CalcField)
            {
                // Calc fields support prefixes that mess with literal
                // evaluation, so detect and remove them.
                ParseCalcFilterPrefixes(ref filterString, ref fieldValue, ref filterValue);
            }

            // Option literals compare by option index, Code literals compare against the
            // upper-cased filter, so a value "ABC" matches the filter "abc", and other types match
            // only when field and filter values have the same runtime type and are equal.
            if (FilterIsLiteral(Convert.ToString(filterValue)))
            {
                if (field.Type == NavFieldType.Option)
                {
                    isMatch = MatchOptionLiteral(field, fieldValue, filterValue);
                    return true;
                }
                else
                {
                    if (field.Type == NavFieldType.Code || field.Type == NavFieldType.OemCode)
                    {
                        isMatch = fieldValue.Equals(filterString.ToUpper());
                        return true;
                    }
                    if (fieldValue.GetType() == filterValue.GetType())
                    {
                        isMatch = fieldValue.Equals(filterValue);
                        return true;
                    }
                }
            }

            return isMatch = false;
        }

        /// <summary>
        /// Appending fields is allowed for List, RecordSet and Ping queries when applyDefaultSort
        /// is true; a null applyDefaultSort counts as false. In every other case the result is true
        /// only when a manual sort is requested and the query has calc fields.
        /// </summary>
        protected bool ShouldAppendFieldsToSort(QueryTypes queryType, bool? applyDefaultSort, bool manualSort, bool containsCalcFields)
        {
            //only queryies that use a list of fields allow to append fields to a sortquery
            if ((queryType == QueryTypes.List || queryType == QueryTypes.RecordSet || queryType == QueryTypes.Ping))
            {
                // append fields to sortquery if default sort is true. it only works for records as the ListQuery types do no support sorting
                if (applyDefaultSort.HasValue && applyDefaultSort.Value)
                {
                    return true;
                }
            }

            // manual sort is only necessary if calcfields in query
            return (manualSort && containsCalcFields);
        }

        /// <summary>
        /// Finds the NAV language for the data source's LCID and reads the embedded byte resource
        /// named STX_ followed by that language's LCID, for example STX_1031 for LCID 1031. When
        /// the resource is missing or is not a byte array, the module is created with a null
        /// stream.
        /// </summary>
        protected NavLanguageModule LoadLanguageModuleResource()
        {
            Stream languageStream = null;

            NavLanguageInfo language = NavLanguages.GetLanguage((int)Info.LCID);
            byte[] dataBytes = NavResources.ResourceManager.GetObject(string.Format("STX_{0}", language.LCID)) as byte[];

            if (dataBytes != null)
            {
                languageStream = new MemoryStream(dataBytes);
            }

            return new NavLanguageModule(null, languageStream, language);
        }

        /// <summary>
        /// Applies the three delta sections to the table element in a fixed order: content writes,
        /// then attribute writes, then multi-language attribute writes, which use the same handler.
        /// Because each step searches the already updated tree, attribute writes can reach elements
        /// a content write inserted. Missing sections are skipped.
        /// </summary>
        protected void ProcessMetadataDeltas(XElement tableElement, XElement deltasElement)
        {
            // apply ContentWrites
            XElement contentWrites = deltasElement.Element(MetadataNamespace + "ContentWrites");
            if (contentWrites != null)
            {
                ProcessContentWrites(tableElement, contentWrites);
            }

            // apply AttributeWrites
            XElement attributeWites = deltasElement.Element(MetadataNamespace + "AttributeWrites");
            if (attributeWites != null)
            {
                ProcessAttributeWrites(tableElement, attributeWites);
            }

            // apply AttributeMultiLanguageWrites
            attributeWites = deltasElement.Element(MetadataNamespace + "AttributeMultiLanguageWrites");
            if (attributeWites != null)
            {
                ProcessAttributeWrites(tableElement, attributeWites);
            }
        }

        #region LoadTableDetails
        /// <summary>
        /// Each TableRelations element under the field becomes a NavTableRelation linking this
        /// field's name to the related table and field id, plus any FIELD filters, and is added to
        /// both the field details and the event args. A BelroTiaException while reading one
        /// relation is logged and only that relation is skipped; other exceptions propagate.
        /// </summary>
        private void LoadTableRelations(LoadTableDetailsEventArgs e, XElement fieldElement, NavFieldDetails fieldDetails, NavTableInfo table)
        {
            foreach (var relationsElement in fieldElement.Elements(MetadataNamespace + XmlTableRelationsElement))
            {
                string fieldName = fieldElement.Attribute(XmlNameAttribute).Value;
                try
                {
                    string relatedTableName = relationsElement.Attribute(XmlTableRelationsTableNameAttribute).Value;
                    string relatedTableFieldId = relationsElement.Attribute(XmlTableRelationsFieldIdAttribute).Value;

                    // The RTC uses zero instead of null in some places, so check them here
                    if (relatedTableFieldId == "0")
                    {
                        relatedTableFieldId = null;
                    }

                    NavTableRelation tableRelation = new NavTableRelation(relatedTableName);
                    tableRelation.FieldRelations.Add(new NavFieldRelation(fieldName, relatedTableFieldId));

                    LoadTableRelationFilters(tableRelation, relationsElement, table);

                    fieldDetails.TableRelations.Add(tableRelation);
                    e.TableRelations.Add(tableRelation);
                }
                catch (BelroTiaException ex)
                {
                    JetLogger.Instance.Log(() => "Unable to load table relation for table '" + table.Name + "' field '" + fieldDetails.Name + "'.");
                    JetLogger.Instance.Log(ex);
                }
            }
        }

        /// <summary>
        /// Only FIELD filters are read. FilterValue names a field of the current table, looked up
        /// through TryGetSchemaObject; when found, a field relation from that field to the filter's
        /// FieldID value is added. Filters naming no known field add nothing.
        /// </summary>
        private void LoadTableRelationFilters(NavTableRelation tableRelation, XElement relationElement, NavTableInfo table)
        {
            foreach (var filtersElement in relationElement.Elements(MetadataNamespace + XmlFiltersElement))
            {
                // Only Filter Type of "FIELD" is supported here. Filters with types of "Const" and "Var" define hard-coded relationships between
                // dimensions that we don't need to worry about.
                if (filtersElement.Attribute(XmlFilterTypeAttribute).Value == "FIELD")
                {
                    string filterValue = filtersElement.Attribute(XmlFilterValueAttribute).Value;
                    string filteredFieldId = filtersElement.Attribute(XmlTableRelationsFieldIdAttribute).Value;

                    // The RTC uses zero instead of null in some places, so check them here
                    if (filterValue == "0")
                    {
                        filterValue = null;
                    }
                    if (filteredFieldId == "0")
                    {
                        filteredFieldId = null;
                    }

                    NavFieldInfo fieldInfo;
                    if (table.NavFields.TryGetSchemaObject(filterValue, out fieldInfo))
                    {
                        tableRelation.FieldRelations.Add(new NavFieldRelation(fieldInfo.Name, filteredFieldId));
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the field has a CalculationFormula element; the formula is loaded against
        /// the whole schema, the table it reads from is stored on the details, and the fields it
        /// uses are appended to UsedFields.
        /// </summary>
        private void LoadCalcFormula(XElement fieldElement, NavFieldDetails fieldDetails, NavTableInfo table)
        {
            XElement calcFormulaElement = fieldElement.Element(MetadataNamespace + XmlCalculationFormulaElement);
            if (calcFormulaElement != null)
            {
                string calcFormulaTable;
                fieldDetails.CalcFormula.LoadObjectMetadata(calcFormulaElement, table, NavSchema.Tables, out calcFormulaTable);
                fieldDetails.CalcFormulaTable = calcFormulaTable;
                fieldDetails.UsedFields.AddRange(fieldDetails.CalcFormula.GetUsedFields());
            }
        }
        #endregion
        /// <summary>
        /// Builds a fresh filter set for the query, and for a single-record drill-down adds one
        /// filter per record key field with that field's value. Filters are parsed with the
        /// drill-down culture; special filters are then replaced by a primary key filter from
        /// ConvertSpecialDrilldownFilters, and otherwise a web client drill-down has its Date and
        /// DateTime flow filters removed.
        /// </summary>
        private IEnumerable<NavFilterInfo<string>> GetQueryStringFilters(IQuery query, NavTableInfo table, NavDrilldownType drilldownType, string webClientDrilldownRegionFormat)
        {
            FilterSet filterSet = CreateFilterSet(table, query);
            if (query.QueryType == QueryTypes.DrilldownSingleRecord)
            {
                // For a drilldown single, we are just going to add all specified key fields as filters on the page
                foreach (RecordKeyField recordKeyField in query.Key.Fields)
                {
                    filterSet.StringFilters.Add(new NavFilterInfo<string>((NavFieldInfo)table.Fields[recordKeyField.Id], recordKeyField.Value));
                }
            }
            CultureInfo cultureInfo = GetCultureInfo(drilldownType, webClientDrilldownRegionFormat);
            ParseFilters(filterSet.StringFilters, null, cultureInfo);

            if (filterSet.HasSpecialFilters)
            {
                // Extract primary key with a separate query if filter incompatible with RTC.
                return ConvertSpecialDrilldownFilters(query, table);
            }
            else
            {
                // Stupid filters that cause filtering problems but otherwise work fine
                if (drilldownType == NavDrilldownType.WebClient)
                {
                    RemoveInvalidWebClientFilters(filterSet.StringFilters);
                }
                return filterSet.StringFilters;
            }
        }

        // Remove filters that cause the web client login to blow up
        private void RemoveInvalidWebClientFilters(List<NavFilterInfo<string>> filters)
        {
            // RemoveAt(i--) steps back after a removal so the element moved into slot i is
            // examined next; for example, with two Date flow filters in a row, both are removed.
            // The FilterNotSupported notification is sent once, and only if something was removed.
            bool removed = false;
            for (int i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];

                // Don't filter on flow filters of type date
                if (filter.Field.Class == NavFieldClass.FlowFilter)
                {
                    if ((filter.Field.Type == NavFieldType.Date)
                        || (filter.Field.Type == NavFieldType.DateTime))
                    {
                        removed = true;
                        filters.RemoveAt(i--);
                    }
                }
            }

            if (removed)
            {
                Mediator.Instance.NotifyAction(MediatorNotifications.FilterNotSupported);
            }
        }

        /// <summary>
        /// Works only for a single-field primary key: more key fields, or a query returning no
        /// rows, throw NavDrilldownInvalidException. The query Clone returns is changed into a
        /// string List query selecting just that key field, its values are joined by
        /// BuildFilterString within MaxRtcDrilldownFilterLength characters, and a single filter on
        /// the key field is returned.
        /// </summary>
        private IEnumerable<NavFilterInfo<string>> ConvertSpecialDrilldownFilters(IQuery query, NavTableInfo table)
        {
            if (table.PrimaryKey.Fields.Count > 1)
            {
                throw new NavDrilldownInvalidException();
            }
            IQuery newQuery = query.Clone();
            newQuery.QueryType = QueryTypes.List;
            newQuery.ResultType = ResultTypes.String;
            ((IListQuery)newQuery).Fields.Clear();
            ((IListQuery)newQuery).Fields.Add(table.PrimaryKey.Fields[0].Name);

            object[] values = QueryValues(newQuery);
            if (values.Length == 0)
            {
                throw new NavDrilldownInvalidException();
            }

            IEnumerable<string> stringValues = values.Select(value => Convert.ToString(value));
            string valueString = BuildFilterString(stringValues, MaxRtcDrilldownFilterLength);

            return new List<NavFilterInfo<string>>()
            {
                new NavFilterInfo<string>(table.PrimaryKey.Fields[0], valueString)
            };
        }

        /// <summary>
        /// The first Key element is loaded as the primary key and each later one is loaded with it,
        /// so its field list gets the primary key fields appended. If the first element has no Key
        /// attribute, primaryKey stays null and later keys are loaded without that appending.
        /// keyElements must not be empty; TryLoadKeysFromMetadataObject calls this only with at
        /// least one element.
        /// </summary>
        private NavKey[] LoadKeys(NavTableInfo table, XElement[] keyElements)
        {
            List<NavKey> keys = new List<NavKey>();
            NavKey primaryKey;
            if (TryLoadKey(table, keyElements[0], out primaryKey))
            {
                keys.Add(primaryKey);
            }

            for (int i = 1; i < keyElements.Length; i++)
            {
                NavKey candidate;
                if (TryLoadKey(table, keyElements[i], out candidate, primaryKey))
                {
                    keys.Add(candidate);
                }
            }

            return keys.ToArray();
        }

        // NAV keys appear not to use object names to refer
        // to fields, but their IDs. This code bridges that gap
        // by creating a NAV key object that the rest of our code
        // can understand.
        private bool TryLoadKey(NavTableInfo table, XElement keyElement, out NavKey key, NavKey primaryKey = null)
        {
            // Without a Key attribute, key stays null and false is returned, so the caller leaves
            // this element out. SumIndexFields is optional and gives an empty list when absent.
            key = null;
            string keyFieldsA;
            if (TryGetAttributeValue(keyElement, "Key", out keyFieldsA))
            {
                var keyFields = ParseKeyFields(table, keyFieldsA).ToList();
                var sumIndexedFields = new List<NavFieldInfo>();
                string keyFieldsB;
                if (TryGetAttributeValue(keyElement, "SumIndexFields", out keyFieldsB))
                {
                    sumIndexedFields.AddRange(ParseKeyFields(table, keyFieldsB));
                }

                // order of keys is important as first key is the primary.
                // for secondary keys, the primary key is appended at the end of the key collection
                // and added to the NavKey object.
                if (primaryKey != null)
                {
                    AppendPrimaryKey(keyFields, primaryKey.Fields);
                }

                key = new NavKey(keyFields, sumIndexedFields);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each comma-separated entry is expected to be "Field" plus a field id; the first five
        /// characters are dropped and the rest parsed as an integer. For example, "Field1,Field3"
        /// yields fields 1 and 3. Entries too short, with a non-numeric rest, or with ids the table
        /// does not have are skipped without error.
        /// </summary>
        private IEnumerable<NavFieldInfo> ParseKeyFields(NavTableInfo table, string keyString)
        {
            foreach (string keyId in keyString.Split(new[] { ',' }))
            {
                int fieldIDIndex = "Field".Length;
                int id;

                if (keyId.Length > fieldIDIndex && int.TryParse(keyId.Substring(fieldIDIndex), out id))
                {
                    if (table.NavFields.Contains(id))
                    {
                        yield return table.NavFields[id];
                    }
                }
            }
        }

        /// <summary>
        /// The attribute name is matched as given, without the metadata namespace; a missing
        /// attribute gives false and a null value.
        /// </summary>
        private bool TryGetAttributeValue(XElement element, XName attributeName, out string value)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                value = attribute.Value;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Registers a field's position in queryFields. A new field is appended and mapped to its
        /// new index; for example, adding C to [A, B] maps C to 2. A field already in the list is
        /// mapped to its existing index unless it is already mapped or addIndexWhenPresent is
        /// false; an existing mapping is never overwritten.
        /// </summary>
        private void AddFieldIndex(List<NavFieldInfo> queryFields, Dictionary<NavFieldInfo, int> fieldIndexes, NavFieldInfo field, bool addIndexWhenPresent = true)
        {
            int index = queryFields.IndexOf(field);
            if (index < 0)
            {
                fieldIndexes.Add(field, queryFields.Count);
                queryFields.Add(field);
            }
            else if (!fieldIndexes.ContainsKey(field) && addIndexWhenPresent)
            {
                fieldIndexes.Add(field, index);
            }
        }

        /// <summary>
        /// A calc field's value is computed with the record key, appended to the end of record, and
        /// its entry in calcFieldIndexes pointed at that new slot so later readers such as
        /// GetSortKey find it. Any other field must already be registered in calcFieldIndexes, or
        /// the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private object GetCalcFilterFieldValue(NavFilterInfo<string> calcFilter, Dictionary<NavFieldInfo, int> calcFieldIndexes, RecordKey key, List<object> record)
        {
            object val;
            if (calcFilter.Field.Class == NavFieldClass.CalcField)
            {
                val = CalcFieldDelegate(calcFilter.Field.Name, key);
                calcFieldIndexes[calcFilter.Field] = record.Count;
                record.Add(val);
            }
            else
            {
                val = record[calcFieldIndexes[calcFilter.Field]];
            }
            return val;
        }

        /// <summary>
        /// Both sides are reduced to option indexes: an int is used as is, field value text is
        /// looked up with GetOptionIndex, and filter text is first tried as an integer and then as
        /// an option name. For example, a field value "Open" and filter "0" match when
        /// GetOptionIndex("Open") returns 0.
        /// </summary>
        private bool MatchOptionLiteral(NavFieldInfo field, object fieldValue, object filterValue)
        {
            int fieldInt = (fieldValue is int) ? (int)fieldValue : field.GetOptionIndex(fieldValue.ToString());

            int filterInt;
            if (filterValue is int)
            {
                filterInt = (int)filterValue;
            }
            else if (!int.TryParse(filterValue.ToString(), out filterInt))
            {
                filterInt = field.GetOptionIndex(filterValue.ToString());
            }

            return fieldInt == filterInt;
        }

        /// <summary>
        /// Strips a number or date prefix from the filter text. After a number prefix, the rest
        /// becomes a decimal filter value if decimal.TryParse accepts it. After a date prefix, a
        /// literal date becomes a DateTime filter value, and the field value is brought to DateTime
        /// too: text through the same date parser, or a double read as an OLE Automation date with
        /// DateTime.FromOADate. Values that do not parse are left as they were.
        /// </summary>
        private void ParseCalcFilterPrefixes(ref string stringValue, ref object fieldValue, ref object filterValue)
        {
            string parsedString;
            if (NavFilterParser.HasNumberPrefix(stringValue, out parsedString))
            {
                stringValue = stringValue.Substring(parsedString.Length);

                decimal parsedValue;
                if (decimal.TryParse(stringValue, out parsedValue))
                {
                    filterValue = parsedValue;
                }
            }
            else
            if (NavFilterParser.HasDatePrefix(stringValue, out parsedString))
            {
                stringValue = stringValue.Substring(parsedString.Length);

                DateTime dateValue;
                if (FilterIsLiteral(stringValue) && NavFilterParser.TryParseDateLiteral(stringValue, out dateValue))
                {
                    filterValue = dateValue;
                }

                string fieldString = fieldValue as string;
                if (fieldString != null && FilterIsLiteral(fieldString) && NavFilterParser.TryParseDateLiteral(fieldString, out dateValue))
                {
                    fieldValue = dateValue;
                }
                else
                {
                    double doubleValue;
                    if (fieldValue is double)
                    {
                        doubleValue = (double)fieldValue;
                        fieldValue = DateTime.FromOADate(doubleValue);
                    }

                }

            }
        }

        private bool FilterIsLiteral(string filter)
        {
            FilterTokenizer tokenizer = new FilterTokenizer(filter);

            // Empty filters are treated like literals
            if (!tokenizer.MoveNext()) return true;

            // Filters that don't start with a literal are no good
            if (tokenizer.Token.TokenType != FilterTokenType.Literal)
            {
                return false;
            }

            // Any remaining wildcard literals make the whole thing not
            // work. We know what we need to do about leading / trailing
            // wildcards, but don't know the best way to handle both.
            if (tokenizer.Token.Value.Contains("*")
                || tokenizer.Token.Value.Contains("?")
                || tokenizer.Token.Value.StartsWith("@"))
            {
                return false;
            }

            // If everything's fine, then the filter is good.
            return !tokenizer.MoveNext();
        }

        /// <summary>
        /// Converts a NavFieldType field type to a .Net type.
        /// </summary>
        private Type GetDotNetType(NavFieldType fieldType)
        {
            // Column type for the one-row DataTable in CalcFilterMatches; it has to agree with
            // GetAdoType for the same field type, since both describe the column named "Column".
            // Types not listed, such as Code, map to string.
            switch (fieldType)
            {
                case NavFieldType.BigInteger:
                case NavFieldType.Duration:
                    return typeof(long);
                case NavFieldType.TableFilter:
                case NavFieldType.RecordID:
                case NavFieldType.Binary:
                case NavFieldType.BLOB:
                    return typeof(byte[]);
                case NavFieldType.Boolean:
                    return typeof(bool);
                case NavFieldType.Date:
                case NavFieldType.Time:
                case NavFieldType.DateTime:
                    return typeof(DateTime);
                case NavFieldType.Decimal:
                    return typeof(decimal);
                case NavFieldType.GUID:
                    return typeof(Guid);
                case NavFieldType.Integer:
                case NavFieldType.Option:
                    return typeof(Int32);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Retrieves a DataTableSchema based on the passed fieldtype.
        /// Used to evaluate if calc fields values match filters.
        /// </summary>
        private AdoDataSourceSchema GetDataTableSchema(NavFieldType fieldType)
        {
            // Create ADO.NET table for performing filter calculations
            SqlDataSourceSchema schema = new SqlDataSourceSchema(false, false) { BlankMatchesNull = true };
            // Literal settings for DataTable expression syntax: dates in '#', names in '[]', and
            // no BETWEEN or upper-case function, which DataTable expressions lack, while TRIM is
            // available. The schema, its single table and its column are supplied on request
            // through these event handlers, each capturing fieldType.
            schema.LiteralsRequested += delegate (object sender, ItemsRequestedEventArgs<AdoDataSourceSchemaLiterals> e)
            {
                e.Items.DatePrefix = "#";
                e.Items.DateSuffix = "#";
                e.Items.QuotePrefix = "[";
                e.Items.QuoteSuffix = "]";
                e.Items.TrimFormatString = "TRIM({0})";
                e.Items.SupportsBetween = false;
                e.Items.SupportsToUpper = false;
            };
            // The table name must match the DataTable created in CalcFilterMatches, which looks it
            // up by XLIFFTable.
            AdoTableInfo table = new AdoTableInfo(XLIFFTable);
            table.FieldsRequested += delegate (object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
            {
                e.Items.Add(new FieldInfo("Column", GetAdoType(fieldType), FieldClass.Normal));
            };
            schema.TablesRequested += delegate (object sender, ItemsRequestedEventArgs<List<TableInfo>> e)
            {
                e.Items.Add(table);
            };
            return schema;
        }

        /// <summary>
        /// Converts a Nav type to an ADO type.
        /// </summary>
        private int GetAdoType(NavFieldType fieldType)
        {
            // Mirrors GetDotNetType for the ADO field of the filter schema, returning the
            // SqlDbType member cast to int. Binary and BLOB map to Image while TableFilter and
            // RecordID map to VarBinary, and unlisted types map to VarChar.
            switch (fieldType)
            {
                case NavFieldType.BigInteger:
                case NavFieldType.Duration:
                    return (int)SqlDbType.BigInt;
                case NavFieldType.Binary:
                case NavFieldType.BLOB:
                    return (int)SqlDbType.Image;
                case NavFieldType.TableFilter:
                case NavFieldType.RecordID:
                    return (int)SqlDbType.VarBinary;
                case NavFieldType.Boolean:
                    return (int)SqlDbType.TinyInt;
                case NavFieldType.Date:
                case NavFieldType.Time:
                case NavFieldType.DateTime:
                    return (int)SqlDbType.DateTime;
                case NavFieldType.Decimal:
                    return (int)SqlDbType.Decimal;
                case NavFieldType.GUID:
                    return (int)SqlDbType.UniqueIdentifier;
                case NavFieldType.Integer:
                case NavFieldType.Option:
                    return (int)SqlDbType.Int;
                default:
                    return (int)SqlDbType.VarChar;
            }
        }

        #region ProcessMetadataDeltas
        /// <summary>
        /// Each child of the content section replaces or adds one element. ParentName, with
        /// optional ParentKeyAttribute and ParentKeyValue, locates the parent through
        /// GetParentElement, and TargetName names the new element inside the write element. With
        /// TargetKeyAttribute and TargetKeyValue, the parent's first child whose attribute has that
        /// value is replaced, for example the child with ID="5"; without them, the first child
        /// named TargetName is replaced. When no child matches, the new element is appended.
        /// ParentName and TargetName must be present.
        /// </summary>
        private void ProcessContentWrites(XElement tableElement, XElement contentElement)
        {
            foreach (var element in contentElement.Elements())
            {
                // get parent
                string parentName = element.Attribute("ParentName").Value;
                string targetName = element.Attribute("TargetName").Value;

                string targetKeyAttribute = element.Attribute("TargetKeyAttribute")?.Value;
                string targetKeyValue = element.Attribute("TargetKeyValue")?.Value;

                string parentKeyAttribute = element.Attribute("ParentKeyAttribute")?.Value;
                string parentKeyValue = element.Attribute("ParentKeyValue")?.Value;

                XElement parent = GetParentElement(tableElement, parentName, parentKeyAttribute, parentKeyValue);

                XElement target = element.Element(MetadataNamespace + targetName);

                if (targetKeyAttribute != null && targetKeyValue != null)
                {
                    // Any child element of the parent is considered here, whatever its name.
                    XElement targetElement = parent.Elements().FirstOrDefault(e => e.Attribute(targetKeyAttribute)?.Value == targetKeyValue);
                    if (targetElement != null)
                    {
                        targetElement.ReplaceWith(target);
                    }
                    else
                    {
                        parent.Add(target);
                    }
                }
                else
                {
                    XElement targetElement = parent.Element(MetadataNamespace + targetName);

                    if (targetElement != null)
                    {
                        targetElement.ReplaceWith(target);
                    }
                    else
                    {
                        parent.Add(target);
                    }
                }
            }
        }

        /// <summary>
        /// With a key attribute and value, the first descendant of that name anywhere below the
        /// table element whose attribute matches is returned, or null. Without them, the table
        /// element itself is returned when its local name equals parentName, otherwise its first
        /// direct child of that name, or null.
        /// </summary>
        private XElement GetParentElement(XElement tableElement, string parentName, string parentKeyAttribute, string parentKeyValue)
        {
            if (parentKeyAttribute != null && parentKeyValue != null)
            {
                XElement tableElementByAttribute = tableElement.Descendants(MetadataNamespace + parentName)
                    .FirstOrDefault(e => e.Attribute(parentKeyAttribute)?.Value == parentKeyValue);
                return tableElementByAttribute;
            }
            else if (tableElement.Name.LocalName == parentName)
            {
                return tableElement;
            }

            return tableElement.Element(MetadataNamespace + parentName);
        }

        /// <summary>
        /// Each write locates its parent the same way as a content write. AttributeValue, when
        /// given, sets the attribute outright; Language together with Value merges one language
        /// into a caption list through UpdateCaptionValue. When both are present the set runs
        /// first, so the merge starts from the new value. ParentName and AttributeName must be
        /// present.
        /// </summary>
        private void ProcessAttributeWrites(XElement tableElement, XElement attributesElement)
        {
            foreach (var attributeElement in attributesElement.Elements())
            {
                string parentName = attributeElement.Attribute("ParentName").Value;
                string parentKeyAttribute = attributeElement.Attribute("ParentKeyAttribute")?.Value;
                string parentKeyValue = attributeElement.Attribute("ParentKeyValue")?.Value;

                string attributeName = attributeElement.Attribute("AttributeName").Value;

                string attributeValue = attributeElement.Attribute("AttributeValue")?.Value;
                string language = attributeElement.Attribute("Language")?.Value;
                string value = attributeElement.Attribute("Value")?.Value;

                XElement parentElement = GetParentElement(tableElement, parentName, parentKeyAttribute, parentKeyValue);

                if (attributeValue != null)
                {
                    parentElement.SetAttributeValue(attributeName, attributeValue);
                }

                if (language != null && value != null)
                {
                    string currentValues = parentElement.Attribute(attributeName)?.Value;
                    if (currentValues == null)
                    {
                        parentElement.SetAttributeValue(attributeName, attributeValue);
                    }
                    else
                    {
                        UpdateCaptionValue(parentElement, attributeName, currentValues, language, value);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a caption list with one language added or replaced. The current text is split
        /// with ParseCaptionML, the language entry is overwritten with the unquoted new value, and
        /// every entry is written back as code, '=', the value passed through Quote, and ';'. For
        /// example, ENU=Customer; with language DEU and value Kunde gives entries for ENU and DEU.
        /// </summary>
        private void UpdateCaptionValue(XElement parentElement, string attributeName, string currentValue, string language, string value)
        {
            var captions = ParseCaptionML(currentValue);
            captions[language] = value.Unquote("\"");
            StringBuilder sb = new StringBuilder();
            foreach (var pair in captions)
            {
                sb.Append(pair.Key);
                sb.Append("=");
                sb.Append(pair.Value.Quote("\""));
                sb.Append(";");
            }

            parentElement.SetAttributeValue(attributeName, sb.ToString());
        }
        #endregion

        private CultureInfo GetCultureInfo(NavDrilldownType drilldownType, string webClientDrilldownRegionFormat)
        {
            // Drill-downs other than the web client use the operating system culture. For the web
            // client, any non-blank region format must be a known culture name, such as de-DE, or
            // InvalidWebClientDrilldownCultureException is thrown.
            CultureInfo cultureInfo = EnvironmentUtility.CurrentOSCulture;
            if (drilldownType == NavDrilldownType.WebClient)
            {
                if (string.IsNullOrWhiteSpace(webClientDrilldownRegionFormat))
                {
                    // Invariant culture as the default if Region Format is not set
                    cultureInfo = CultureInfo.InvariantCulture;
                }
                else
                {
                    try
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(webClientDrilldownRegionFormat);
                    }
                    catch (CultureNotFoundException ex)
                    {
                        throw new InvalidWebClientDrilldownCultureException(webClientDrilldownRegionFormat, ex);
                    }
                }
            }
            return cultureInfo;
        }
    }
}
