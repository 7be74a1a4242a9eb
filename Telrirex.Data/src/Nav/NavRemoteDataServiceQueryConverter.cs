/*
 * Adjusts remote query filters to the schema. Filters on date, numeric and boolean fields are
 * reparsed with the given parser under the invariant culture; other filters pass through
 * unchanged.
 */
using System;
using System.Globalization;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Nav
{
    internal class NavRemoteDataServiceQueryConverter : RemoteDataServiceQueryConverter
    {
        private NavFilterParser FilterParser { get; }

        private Func<NavTableInfo, string, bool, bool, NavFieldInfo> FindField { get; }


        public NavRemoteDataServiceQueryConverter(DataSourceSchema schema, NavFilterParser filterParser, Func<NavTableInfo, string, bool, bool, NavFieldInfo> findField) : base(schema)
        {
            if (filterParser == null)
            {
                throw new ArgumentNullException(nameof(filterParser));
            }

            if (findField == null)
            {
                throw new ArgumentNullException(nameof(findField));
            }

            FilterParser = filterParser;
            FindField = findField;
        }

        /// <summary>
        /// Filters that begin with = are returned unchanged, and so are filters on fields of other
        /// types; a filter on a text field comes back exactly as it was passed.
        /// </summary>
        protected override string ParseFilter(string table, string field, string filter)
        {
            if (!filter.StartsWith("="))
            {
                TableInfo tableInfo = Schema.Tables[table];
                // The field is resolved through the delegate given to the constructor, and the
                // table looked up by name is cast to NavTableInfo.
                NavFieldInfo fieldInfo = FindField.Invoke((NavTableInfo)tableInfo, field, false, true);
                if (Schema.FieldIsDate(fieldInfo) || Schema.FieldIsNumeric(fieldInfo) || fieldInfo.Type == NavFieldType.Boolean)
                {
                    NavFilterInfo<string> info = new NavFilterInfo<string>(fieldInfo, filter, false);
                    // The invariant culture makes the result independent of the current thread's
                    // culture settings.
                    return FilterParser.Parse(info, CultureInfo.InvariantCulture);
                }
            }
            return filter;
        }
    }
}
