/*
 * Provides the shared part of a data source's schema: a lazily built, case-insensitive dictionary
 * of tables, plus helpers that classify and parse fields by their integer type code. Derived
 * classes supply the type tests and the parsing, and the field helpers all funnel through
 * GetFieldType before reaching them. The table list is not held up front but requested once
 * through the TablesRequested event, and events raised by tables or during loading are re-raised
 * from this object. GetQueryField resolves a field name against a query in three stages: the
 * query's own table, its flow fields, then its link filters.
 */
using Telrirex.Data.Shared;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace Telrirex.Data
{
    [DataContract]
    internal abstract class DataSourceSchema : IExtensibleDataObject
    {
        /// <summary>
        /// Guards the one-time build of myTables so concurrent first reads raise TablesRequested
        /// only once.
        /// </summary>
        [DataMember]
        private object TableLock { get; set; } = new object();
        [DataMember]
        private TableDictionary myTables;
#pragma warning disable 0618
        /// <summary>
        /// Built on first read with double-checked locking, and every later read returns the same
        /// dictionary. If a handler throws, myTables stays null and the next read tries again.
        /// </summary>
        public TableDictionary Tables
        {
            get
            {
                if (this.myTables == null)
                {
                    lock (this.TableLock)
                    {
                        if (this.myTables == null)
                        {
                            // Items on these args is never null, so with no handler attached the
                            // schema ends up with an empty table dictionary.
                            ItemsRequestedEventArgs<List<TableInfo>> e = new ItemsRequestedEventArgs<List<TableInfo>>();
                            // Progress reports raised on the args by the loading handler are
                            // forwarded to this schema's own ItemsLoadingProgressRequested.
                            e.ItemsLoadingProgressRequested += this.ItemsLoading_ProgressRequested;
                            this.OnTablesRequested(e);
                            this.myTables = this.CreateTableDictionary(e.Items);
                            // Subscribing here, once per table when the dictionary is built, lets
                            // favourites changes on any table surface through this schema's
                            // FavoritesChanged.
                            foreach (TableInfo table in this.myTables)
                            {
                                table.FavoritesChanged += this.Table_FavoritesChanged;
                            }
                        }
                    }
                }

                return this.myTables;
            }
        }
#pragma warning restore 0618

        public event EventHandler<ItemsRequestedEventArgs<List<TableInfo>>> TablesRequested;

        public event EventHandler<FavoritesChangedEventArgs> FavoritesChanged;

        public event EventHandler<ItemsRequestedEventArgs<List<SchemaObjectInfo>>> ItemsLoadingProgressRequested;

        public ExtensionDataObject ExtensionData { get; set; }

        public Boolean FieldIsNumeric(FieldInfo field)
        {
            return this.IsNumericType(this.GetFieldType(field));
        }

        public Boolean FieldIsDuration(FieldInfo field)
        {
            return this.IsDurationType(this.GetFieldType(field));
        }

        public Boolean FieldIsBinary(FieldInfo field)
        {
            return this.IsBinaryType(this.GetFieldType(field));
        }

        public Boolean FieldIsRecordId(FieldInfo field)
        {
            return this.IsRecordIdType(this.GetFieldType(field));
        }

        public Boolean FieldIsText(FieldInfo field)
        {
            return this.IsTextType(this.GetFieldType(field));
        }

        public virtual Boolean FieldIsDate(FieldInfo field)
        {
            return this.IsDateType(this.GetFieldType(field));
        }

        public virtual Boolean FieldIsGuid(FieldInfo field)
        {
            return this.IsGuidType(this.GetFieldType(field));
        }

        /// <summary>
        /// A null or empty value yields String.Empty rather than a typed value, and a missing
        /// culture falls back to the operating system culture before the derived parser runs.
        /// </summary>
        public object ParseFieldValue(FieldInfo field, String value, CultureInfo culture = null)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            culture = culture ?? EnvironmentUtility.CurrentOSCulture;
            return this.ParseFieldValue(this.GetFieldType(field), value, culture);
        }

        /// <summary>
        /// Tries the query's table first, then a flow field whose Id matches, looked up by its Name
        /// in that same table, then the first link filter that declares the field. Returns null if
        /// all three fail.
        /// </summary>
        public FieldInfo GetQueryField(QueryInfo query, String field)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (String.IsNullOrEmpty(field))
            {
                throw new ArgumentNullException("field");
            }

            FieldInfo fieldInfo;
            TableInfo table;
            if (this.Tables.TryGetSchemaObject(query.Table, out table) && table.Fields.TryGetSchemaObject(field, out fieldInfo))
            {
                return fieldInfo;
            }

            SpecialFieldInfo flowField = query.FlowFields.FirstOrDefault(f => f.Id.IsEquivalentTo(field));
            // The flow-field stage needs the query's table to have been found; if it was not, this
            // stage is skipped.
            if (flowField != null && table != null && table.Fields.TryGetSchemaObject(flowField.Name, out fieldInfo))
            {
                return fieldInfo;
            }

            TableInfo linkTable = this.GetLinkTableForField(field, query.LinkFilters, out String linkField);
            if (linkTable != null && linkTable.Fields.TryGetSchemaObject(linkField, out fieldInfo))
            {
                return fieldInfo;
            }

            return null;
        }

        /// <summary>
        /// The checks run in a fixed order: date, then text, then numeric. A type code that counts
        /// as both date and numeric therefore yields Date, and one matching none yields General.
        /// </summary>
        public NumberFormats GetFieldNumberFormat(FieldInfo field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            if (this.FieldIsDate(field))
            {
                return NumberFormats.Date;
            }
            if (this.FieldIsText(field))
            {
                return NumberFormats.Text;
            }
            if (this.FieldIsNumeric(field))
            {
                return NumberFormats.Number;
            }
            return NumberFormats.General;
        }

        protected virtual void OnTablesRequested(ItemsRequestedEventArgs<List<TableInfo>> e)
        {
            this.TablesRequested?.Invoke(this, e);
        }

        protected virtual void OnFavoritesChanged(FavoritesChangedEventArgs e)
        {
            this.FavoritesChanged?.Invoke(this, e);
        }

        protected virtual void OnItemsLoadingProgressRequested(ItemsRequestedEventArgs<List<SchemaObjectInfo>> e)
        {
            this.ItemsLoadingProgressRequested?.Invoke(this, e);
        }

        protected abstract Boolean IsNumericType(Int32 fieldType);
        protected virtual Boolean IsDurationType(Int32 fieldType)
        {
            return false;
        }
        protected abstract Boolean IsBinaryType(Int32 fieldType);
        protected virtual Boolean IsRecordIdType(Int32 fieldType)
        {
            return false;
        }
        protected abstract Boolean IsTextType(Int32 fieldType);
        protected abstract Boolean IsDateType(Int32 fieldType);
        protected abstract Boolean IsGuidType(Int32 fieldType);

        /// <summary>
        /// Keys compare in the current culture ignoring case, so "Customer" and "CUSTOMER" find the
        /// same table.
        /// </summary>
        protected virtual TableDictionary CreateTableDictionary(IEnumerable<TableInfo> tables)
        {
            return new TableDictionary(tables, StringComparer.CurrentCultureIgnoreCase);
        }

        protected Int32 GetFieldType(FieldInfo field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            return field.Type;
        }

        /// <summary>
        /// A numeric string maps to true when nonzero, so "0" is false and "2.5" is true. Otherwise
        /// the text goes to Convert.ToBoolean, which accepts "True" or "False" in any case and
        /// throws on anything else.
        /// </summary>
        protected Boolean IsTrue(String value)
        {
            Double doubleValue;
            return !Double.TryParse(value, out doubleValue) ? Convert.ToBoolean(value) : Convert.ToBoolean(doubleValue);
        }

        protected abstract object ParseFieldValue(Int32 fieldType, String value, CultureInfo culture);

        private void Table_FavoritesChanged(object sender, FavoritesChangedEventArgs e)
        {
            this.OnFavoritesChanged(e);
        }

        private void ItemsLoading_ProgressRequested(object sender, ItemsRequestedEventArgs<List<SchemaObjectInfo>> e)
        {
            this.OnItemsLoadingProgressRequested(e);
        }

        /// <summary>
        /// Walks each link filter down its chain, following only the first nested link at each
        /// level, and returns the table of the first link whose fields contain a matching Id.
        /// fieldName receives that field's Name, and stays null when nothing matches.
        /// </summary>
        private TableInfo GetLinkTableForField(String field, IEnumerable<LinkFilterInfo> linkFilters, out String fieldName)
        {
            TableInfo table = null;
            fieldName = null;

            foreach (LinkFilterInfo link in linkFilters)
            {
                for (LinkFilterInfo currentLink = link; currentLink != null; currentLink = currentLink.NestedLinks.FirstOrDefault())
                {
                    SpecialFieldInfo linkField = currentLink.Fields.FirstOrDefault(f => f.Id.IsEquivalentTo(field));
                    if (linkField != null && this.Tables.TryGetSchemaObject(currentLink.LinkTable, out table))
                    {
                        fieldName = linkField.Name;
                        return table;
                    }
                }
            }

            return table;
        }
    }
}
