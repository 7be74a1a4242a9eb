/*
 * Wraps one pivot cache definition of the workbook together with the pivot tables that use it, and
 * edits their EPPlus XML in place. Reads go through the worksheetSource element, where a name
 * attribute takes precedence over the sheet and ref attributes. TryGetUnsupportedFeatures reports
 * the cache features that UpdateData does not rebuild. UpdateData reads the source cells, rewrites
 * the shared items in the definition and resets each table's item list for those fields. It then
 * replaces the records part and marks the cache to refresh on load. A single namespace manager,
 * which binds the prefix d to the main spreadsheet namespace, serves every XPath query on both the
 * cache XML and the pivot table XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Table.PivotTable;

namespace PririNor.EPPlus
{
    /// <summary>
    /// One pivot cache of the workbook and the pivot tables that share it. UpdateData rebuilds the
    /// cache records and shared items from the worksheet source range; the tables are refreshed by
    /// Excel when the workbook is opened.
    /// </summary>
    internal class SharedPivotCacheDefinition
    {
        /// <summary>
        /// Namespace of the cache and records XML. Elements created here use it so that the d:
        /// queries can find them.
        /// </summary>
        private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        private readonly ExcelWorkbook myWorkbook;
        private readonly List<ExcelPivotTable> myPivotTables;
        private readonly XmlNamespaceManager myNamespaceManager;

        /// <summary>
        /// pivotTables must not be empty, because the definition is taken from the first table; the
        /// other tables are expected to share that definition.
        /// </summary>
        public SharedPivotCacheDefinition(ExcelWorkbook workbook, List<ExcelPivotTable> pivotTables)
        {
            myWorkbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
            myPivotTables = pivotTables ?? throw new ArgumentNullException(nameof(pivotTables));
            Definition = pivotTables.First().CacheDefinition;
            // Built on the cache document's name table so that queries against that document
            // resolve the d prefix.
            myNamespaceManager = CreateNamespaceManager(Definition.CacheDefinitionXml.NameTable);
        }

        public ExcelPivotCacheDefinition Definition { get; }

        /// <summary>
        /// Null when the cache has no worksheet source; the element is looked up again on every
        /// access.
        /// </summary>
        private XmlElement WorksheetSource => (XmlElement)Definition.CacheDefinitionXml.SelectSingleNode("d:pivotCacheDefinition/d:cacheSource/d:worksheetSource", myNamespaceManager);

        /// <summary>
        /// The source as written in the cache: a name or a sheet-qualified address.
        /// </summary>
        public string SourceRange
        {
            get
            {
                XmlElement source = WorksheetSource;
                if (source == null)
                    return string.Empty;
                // A name wins over sheet and ref; otherwise the sheet and ref are combined into
                // one sheet-qualified address.
                return source.HasAttribute("name") ? source.GetAttribute("name") : ExcelCellBase.GetFullAddress(source.GetAttribute("sheet"), source.GetAttribute("ref"));
            }
        }

        public bool RefreshOnLoad
        {
            // A missing attribute reads as false. The setter always writes 1 or 0 rather than
            // removing the attribute.
            get => Definition.CacheDefinitionXml.DocumentElement.GetAttribute("refreshOnLoad") == "1";
            set => Definition.CacheDefinitionXml.DocumentElement.SetAttribute("refreshOnLoad", value ? "1" : "0");
        }

        public static XmlNamespaceManager CreateNamespaceManager(XmlNameTable nameTable)
        {
            var namespaceManager = new XmlNamespaceManager(nameTable);
            namespaceManager.AddNamespace("d", MainNamespace);
            return namespaceManager;
        }

        /// <summary>
        /// The worksheet cells the cache reads, or null when the source is not a worksheet range
        /// (external or OLAP). A named source is resolved to the cells the name refers to.
        /// </summary>
        public ExcelRangeBase GetSourceRangeAddress()
        {
            XmlElement source = WorksheetSource;
            if (source == null)
                return null;

            if (source.HasAttribute("name"))
            {
                string name = source.GetAttribute("name");
                // A name without a sheet attribute is resolved against the first pivot table's
                // sheet.
                ExcelWorksheet sheet = source.HasAttribute("sheet") ? myWorkbook.Worksheets[source.GetAttribute("sheet")] : myPivotTables[0].WorkSheet;
                return EPPlusUtility.GetFormulaAsCellRange(myWorkbook, sheet, name);
            }

            ExcelWorksheet worksheet = myWorkbook.Worksheets[source.GetAttribute("sheet")];
            // The ?. turns a sheet name that is not found into a null result.
            return worksheet?.Cells[source.GetAttribute("ref")];
        }

        public void SetSourceRangeAddress(ExcelWorksheet worksheet, string address)
        {
            // Requires a worksheet source, so WorksheetSource must not be null. The name attribute
            // is removed because it would otherwise take precedence over the new ref in
            // SourceRange and GetSourceRangeAddress.
            XmlElement source = WorksheetSource;
            source.RemoveAttribute("name");
            source.SetAttribute("ref", new ExcelAddress(address).Address);
            source.SetAttribute("sheet", worksheet.Name);
        }

        /// <summary>
        /// Cache features the in-process refresh cannot rebuild: non-worksheet sources, calculated
        /// or grouped fields, calculated items and pivot formats tied to items.
        /// </summary>
        public bool TryGetUnsupportedFeatures(out IEnumerable<string> unsupportedFeatures)
        {
            // Every check runs, so the list holds every problem found, not just the first. The out
            // value is set even when the list is empty.
            var features = new List<string>();
            XmlDocument cache = Definition.CacheDefinitionXml;
            if (WorksheetSource == null)
                features.Add("The cache source is not a worksheet range.");
            // Queries starting with // search the whole cache document.
            if (cache.SelectSingleNode("//d:cacheField[@formula]", myNamespaceManager) != null)
                features.Add("The cache has calculated fields.");
            if (cache.SelectSingleNode("//d:fieldGroup", myNamespaceManager) != null)
                features.Add("The cache has grouped fields.");
            if (cache.SelectSingleNode("//d:calculatedItems", myNamespaceManager) != null)
                features.Add("The cache has calculated items.");

            foreach (ExcelPivotTable pivotTable in myPivotTables)
            {
                // Because of //, this takes the first formats element anywhere in the table XML,
                // or null if there is none.
                XmlNode formatsNode = pivotTable.PivotTableXml.SelectSingleNode("//d:formats", myNamespaceManager);
                var formats = new ExcelFormatsCollection(myNamespaceManager, formatsNode);
                // A format counts when any of its references names specific shared items; == true
                // turns a null References into false.
                if (formats.Any(f => f.References?.Any(r => r.SharedItems.Count > 0) == true))
                    features.Add($"The pivot table {pivotTable.Name} has formats tied to items.");
            }

            unsupportedFeatures = features;
            return features.Count > 0;
        }

        /// <summary>
        /// Rebuilds the cache from the current values of the source range: the first row names the
        /// fields, each further row is a record. Fields with shared items get the distinct values
        /// as items and records point at them; other fields hold their values in the records.
        /// </summary>
        public void UpdateData(ResourceManager resources)
        {
            ExcelRangeBase range = GetSourceRangeAddress();
            if (range == null)
                throw new InvalidOperationException(resources?.GetString("PivotTableSourceNotFoundMessage") ?? "The pivot table source range was not found.");

            XmlDocument cache = Definition.CacheDefinitionXml;
            var fieldNodes = cache.SelectNodes("//d:cacheFields/d:cacheField", myNamespaceManager).Cast<XmlElement>().ToList();
            // The first row holds the field names, so a source range A1:C4 gives 4 - 1 = 3
            // records, rows 2 to 4. A range with only the header row gives zero records.
            int recordCount = range.End.Row - range.Start.Row;
            var recordsDocument = new XmlDocument();
            XmlElement records = recordsDocument.CreateElement("pivotCacheRecords", MainNamespace);
            recordsDocument.AppendChild(records);
            // All record rows are created up front because fields are processed one column at a
            // time, and each field appends its item to every row. Each row therefore ends up with
            // its items in field order.
            var recordRows = Enumerable.Range(0, recordCount).Select(_ => recordsDocument.CreateElement("r", MainNamespace)).ToList();

            for (int field = 0; field < fieldNodes.Count; field++)
            {
                // Cache field i is read from the i-th column of the range, so the fields and the
                // source columns must be in the same order.
                int column = range.Start.Column + field;
                var values = Enumerable.Range(range.Start.Row + 1, recordCount).Select(row => range.Worksheet.Cells[row, column].Value).ToList();
                XmlElement sharedItems = (XmlElement)fieldNodes[field].SelectSingleNode("d:sharedItems", myNamespaceManager);
                // Only a field whose sharedItems already had children is rebuilt with items. A
                // field whose sharedItems is empty or missing keeps its values inline in the
                // records.
                bool useItems = sharedItems != null && sharedItems.HasChildNodes;
                // Distinct compares the boxed cell values with object equality and keeps
                // first-seen order. A string "1" and a number 1 stay separate items, and null from
                // an empty cell becomes an item of its own.
                List<object> distinct = useItems ? values.Distinct().ToList() : null;

                if (sharedItems != null)
                {
                    // XmlElement.RemoveAll removes attributes as well as children, so every
                    // attribute of sharedItems is dropped. Only count is written back, and only
                    // for fields that use items.
                    sharedItems.RemoveAll();
                    if (useItems)
                    {
                        // Items are created by the cache document because a node can only be
                        // appended within the document that created it.
                        distinct.ForEach(value => sharedItems.AppendChild(CreateValue(cache, value)));
                        sharedItems.SetAttribute("count", distinct.Count.ToString(CultureInfo.InvariantCulture));
                    }
                }

                for (int record = 0; record < recordCount; record++)
                {
                    /// <summary>
                    /// An item field gets an x element whose v is the index into distinct. Example:
                    /// values a, b, a give the items a, b and the records x v=0, x v=1, x v=0.
                    /// Other fields get the value element itself.
                    /// </summary>
                    XmlElement item = useItems ? recordsDocument.CreateElement("x", MainNamespace) : CreateValue(recordsDocument, values[record]);
                    if (useItems)
                        item.SetAttribute("v", distinct.IndexOf(values[record]).ToString(CultureInfo.InvariantCulture));
                    recordRows[record].AppendChild(item);
                }

                if (useItems)
                    myPivotTables.ForEach(p => ResetFieldItems(p, field, distinct.Count));
            }

            recordRows.ForEach(r => records.AppendChild(r));
            records.SetAttribute("count", recordCount.ToString(CultureInfo.InvariantCulture));
            // Both attributes carry the same record count as the number of r elements written.
            cache.DocumentElement.SetAttribute("recordCount", recordCount.ToString(CultureInfo.InvariantCulture));

            // The records part's URI and the package are private in EPPlus and are read by
            // reflection. SaveXml then replaces the part's stream with the new document.
            var recordUri = (Uri)EPPlusUtility.GetProperty(typeof(ExcelPivotCacheDefinition), Definition, "CacheRecordUri");
            ExcelPackage package = (ExcelPackage)typeof(ExcelWorkbook).GetField("_package", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(myWorkbook);
            PackageParts.SaveXml(PackageParts.GetPart(package, recordUri), recordsDocument);

            // The table layouts (row and column items) are rebuilt by Excel from the new cache.
            RefreshOnLoad = true;
        }

        /// <summary>
        /// A pivot field with items lists every shared item once, then its default subtotal.
        /// </summary>
        private void ResetFieldItems(ExcelPivotTable pivotTable, int field, int count)
        {
            // XmlNodeList returns null for an index past its end, so a table with fewer pivot
            // fields, or a field with no items element, is skipped.
            var items = (XmlElement)pivotTable.PivotTableXml.SelectNodes("//d:pivotFields/d:pivotField", myNamespaceManager)[field]?.SelectSingleNode("d:items", myNamespaceManager);
            if (items == null)
                return;

            // Removes all old item elements and the attributes of items, so any settings on the
            // old item elements are lost.
            items.RemoveAll();
            for (int i = 0; i < count; i++)
            {
                XmlElement item = items.OwnerDocument.CreateElement("item", MainNamespace);
                item.SetAttribute("x", i.ToString(CultureInfo.InvariantCulture));
                items.AppendChild(item);
            }

            XmlElement subtotal = items.OwnerDocument.CreateElement("item", MainNamespace);
            subtotal.SetAttribute("t", "default");
            items.AppendChild(subtotal);
            // Example: count 2 writes the items x=0 and x=1, then the default subtotal, and sets
            // count to 3.
            items.SetAttribute("count", (count + 1).ToString(CultureInfo.InvariantCulture));
        }

        private static XmlElement CreateValue(XmlDocument document, object value)
        {
            string name;
            string text;
            // Cases are tried in order. A string stays text even when it looks like a number, and
            // any value that no earlier case matches is written as a number.
            switch (value)
            {
                case null:
                    // A missing value is an m element with no v attribute.
                    return document.CreateElement("m", MainNamespace);
                case bool b:
                    name = "b";
                    text = b ? "1" : "0";
                    break;
                case DateTime d:
                    name = "d";
                    // The s format writes year, month and day, then T, then hours, minutes and
                    // seconds, with no time zone.
                    text = d.ToString("s", CultureInfo.InvariantCulture);
                    break;
                case string s:
                    name = "s";
                    text = s;
                    break;
                case ExcelErrorValue e:
                    name = "e";
                    text = e.ToString();
                    break;
                default:
                    name = "n";
                    text = Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                    break;
            }

            XmlElement element = document.CreateElement(name, MainNamespace);
            element.SetAttribute("v", text);
            return element;
        }
    }
}
