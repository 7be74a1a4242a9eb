/*
 * Reads slicer definitions from the parts linked to a worksheet, and slicer cache definitions from
 * the parts linked to a workbook, and wraps their XML in read-only views. Both paths go through
 * PackageParts in the same way: follow relationships of one type, load each target part as XML,
 * then wrap the nodes. A slicer cache builds its child lists once, in its constructor, from the
 * pivot table references, the tabular item list and any OLAP sources. Each nested wrapper reads
 * its own children the same way, and all of them share the namespace manager taken from
 * ExcelSlicer.SlicerDocumentNamespaceManager. The Slicer property is only stored here and is never
 * set by this code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using OfficeOpenXml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// The slicers of one worksheet, read from its slicer parts.
    /// </summary>
    public class ExcelSlicers
    {
        /// <summary>
        /// Relationship type followed from the worksheet part to its slicer parts; GetRelatedParts
        /// drops targets that don't exist in the package.
        /// </summary>
        private const string SlicerRelationshipType = "http://schemas.microsoft.com/office/2007/relationships/slicer";

        /// <summary>
        /// One slicer part can hold several slicer elements, so SelectMany flattens them, keeping
        /// part order and then document order within each part. A sheet with no slicer
        /// relationships gets an empty list. ToList makes every part load and parse here, once.
        /// </summary>
        public ExcelSlicers(ExcelWorksheet worksheet)
        {
            Slicers = PackageParts.GetRelatedParts(PackageParts.GetWorksheetPart(worksheet), SlicerRelationshipType)
                .Select(PackageParts.LoadXml)
                .SelectMany(document => document.SelectNodes("//default:slicer", ExcelSlicer.SlicerDocumentNamespaceManager).Cast<XmlNode>())
                .Select(node => new ExcelSlicer(node, ExcelSlicer.SlicerDocumentNamespaceManager, worksheet))
                .ToList();
        }

        public IReadOnlyList<ExcelSlicer> Slicers { get; }
    }

    /// <summary>
    /// A slicer cache definition: the field it filters and the selected items, for a pivot table
    /// (tabular) or an OLAP source.
    /// </summary>
    public class ExcelSlicerCache : XmlCollectionItemBase
    {
        /// <summary>
        /// Relationship type followed from the workbook part to its slicer cache parts.
        /// </summary>
        private const string SlicerCacheRelationshipType = "http://schemas.microsoft.com/office/2007/relationships/slicerCache";

        /// <summary>
        /// Each part's root element is one cache. The child lists are read once, here, so later
        /// edits to the XML do not show up in them. An OLAP cache has no tabular node, so tabular
        /// is null and TabularDataNode wraps null; when TopNode is null, SelectNodes yields
        /// nothing, so Items is empty.
        /// </summary>
        private ExcelSlicerCache(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
        {
            // The pivot tables this cache is connected to, one wrapper per pivotTable element, in
            // document order.
            PivotTables = Nodes("default:pivotTables/default:pivotTable", n => new SlicerCachePivotTable(NameSpaceManager, n));
            XmlNode tabular = node.SelectSingleNode("default:data/default:tabular", namespaceManager);
            TabularDataNode = new TabularData(namespaceManager, tabular);
            OlapDataSources = Nodes("default:data/default:olap", n => new OlapDataSource(NameSpaceManager, n));
        }

        /// <summary>
        /// Builds one cache per related part, eagerly and in relationship order; the list is empty
        /// when the workbook has no slicer caches.
        /// </summary>
        internal static IEnumerable<ExcelSlicerCache> Load(ExcelWorkbook workbook)
        {
            return PackageParts.GetRelatedParts(PackageParts.GetWorkbookPart(workbook), SlicerCacheRelationshipType)
                .Select(PackageParts.LoadXml)
                .Select(document => new ExcelSlicerCache(ExcelSlicer.SlicerDocumentNamespaceManager, document.DocumentElement))
                .ToList();
        }

        /// <summary>
        /// string.Empty is the default passed for an absent name attribute.
        /// </summary>
        public string Name => GetXmlNodeString("@name", string.Empty);

        public string SourceName => GetXmlNodeString("@sourceName", string.Empty);

        public ExcelSlicer Slicer { get; set; }

        public IReadOnlyList<SlicerCachePivotTable> PivotTables { get; }

        public TabularData TabularDataNode { get; }

        public IReadOnlyList<OlapDataSource> OlapDataSources { get; }

        /// <summary>
        /// Helper shared by the constructor's list properties; a path with no matches yields an
        /// empty list.
        /// </summary>
        private List<T> Nodes<T>(string path, System.Func<XmlNode, T> create) => SelectNodes(this, path).Select(create).ToList();

        /// <summary>
        /// Both null-conditional steps matter: a wrapper made for an absent node has no TopNode,
        /// and the result is then an empty sequence rather than an exception.
        /// </summary>
        internal static IEnumerable<XmlNode> SelectNodes(XmlCollectionItemBase item, string path)
        {
            return item.TopNode?.SelectNodes(path, item.NameSpaceManager)?.Cast<XmlNode>() ?? Enumerable.Empty<XmlNode>();
        }

        public class SlicerCachePivotTable : XmlCollectionItemBase
        {
            public SlicerCachePivotTable(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node) { }

            public string PivotTableName => GetXmlNodeString("@name", string.Empty);
        }

        public class TabularData : XmlCollectionItemBase
        {
            public TabularData(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
            {
                // Items keep document order, so a TabularItem's position in the list is its
                // position in the items element.
                Items = SelectNodes(this, "default:items/default:i").Select(n => new TabularItem(namespaceManager, n)).ToList();
            }

            public IReadOnlyList<TabularItem> Items { get; }
        }

        public class TabularItem : XmlCollectionItemBase
        {
            public TabularItem(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node) { }

            /// <summary>Index into the cache field's shared items.</summary>
            public int AtomIndex => GetXmlNodeInt("@x", 0);

            /// <summary>
            /// A missing s attribute counts as not selected.
            /// </summary>
            public bool IsSelected => GetXmlNodeBool("@s", false);
        }

        public class OlapDataSource : XmlCollectionItemBase
        {
            public OlapDataSource(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
            {
                SlicerLevels = SelectNodes(this, "default:levels/default:level").Select(n => new OlapLevel(namespaceManager, n)).ToList();
                // Selections reuse OlapItem, the same type as the items inside the level ranges.
                Selections = SelectNodes(this, "default:selections/default:selection").Select(n => new OlapItem(namespaceManager, n)).ToList();
            }

            public IReadOnlyList<OlapLevel> SlicerLevels { get; }

            public IReadOnlyList<OlapItem> Selections { get; }
        }

        public class OlapLevel : XmlCollectionItemBase
        {
            public OlapLevel(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
            {
                // Each level lists its ranges, and each range lists its items, both in the order
                // written.
                SlicerRanges = SelectNodes(this, "default:ranges/default:range").Select(n => new OlapRange(namespaceManager, n)).ToList();
            }

            public IReadOnlyList<OlapRange> SlicerRanges { get; }
        }

        public class OlapRange : XmlCollectionItemBase
        {
            public OlapRange(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node)
            {
                Items = SelectNodes(this, "default:i").Select(n => new OlapItem(namespaceManager, n)).ToList();
            }

            public IReadOnlyList<OlapItem> Items { get; }
        }

        /// <summary>
        /// An OLAP member: n is its unique name, c its caption, p its parents.
        /// </summary>
        public class OlapItem : XmlCollectionItemBase
        {
            public OlapItem(XmlNamespaceManager namespaceManager, XmlNode node) : base(namespaceManager, node) { }

            public string Name => GetXmlNodeString("@n", string.Empty);

            /// <summary>
            /// Name is passed as the default, so an item without a caption shows its unique name.
            /// </summary>
            public string DisplayName => GetXmlNodeString("@c", Name);

            /// <summary>
            /// Built anew on every enumeration: nothing is cached, and each pass creates fresh
            /// wrappers for the p children.
            /// </summary>
            public IEnumerable<OlapItem> Parents => SelectNodes(this, "default:p").Select(n => new OlapItem(NameSpaceManager, n));
        }
    }
}
