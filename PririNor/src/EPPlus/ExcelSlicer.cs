/*
 * Wraps a slicer XML element so that its name attribute can be read and written, and links it to
 * the workbook slicer cache named by its "cache" attribute. Linking also sets that cache's
 * back-reference to this slicer. One namespace manager is shared by all slicers and maps the
 * slicer-related prefixes used for XPath lookups.
 */
namespace PririNor.EPPlus
{
    using System.Linq;
    using System.Xml;
    using OfficeOpenXml;

    /// <summary>Class describing a slicer</summary>
    public class ExcelSlicer : XmlCollectionItemBase // inherits XmlCollectionItemBase so that it has the ability to Set and Get XmlNodes easily
    {
        #region Private Members
        private static XmlNamespaceManager _slicerDocumentNamespaceManager;
        #endregion

        #region Public Properties
        /// <summary>Gets the slicer cache.</summary>
        public ExcelSlicerCache SlicerCache { get; private set; }

        /// <summary>The name of the Slicer</summary>
        public string Name
        {
            // Returns an empty string when the name attribute is absent.
            get => GetXmlNodeString("@name", "");
            set => SetXmlNodeString("@name", value);
        }

        /// <summary>XmlNamespaceManager for all slicer related XmlNodes</summary>
        public static XmlNamespaceManager SlicerDocumentNamespaceManager
        {
            get
            {
                // Built on first access and then reused by every instance.
                if (_slicerDocumentNamespaceManager == null)
                {
                    var xnm = new XmlNamespaceManager(new NameTable());
                    xnm.AddNamespace(string.Empty, "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
                    // XPath treats unprefixed names as having no namespace, so the "default"
                    // prefix is how queries reach elements in this URI.
                    xnm.AddNamespace("default", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
                    xnm.AddNamespace("x", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                    xnm.AddNamespace("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                    xnm.AddNamespace("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                    _slicerDocumentNamespaceManager = xnm;
                }

                return _slicerDocumentNamespaceManager;
            }
        }
        #endregion

        #region Private Properties
        private ExcelWorksheet Worksheet { get; set; }
        #endregion

        #region Constructors
        internal ExcelSlicer(XmlNode node, XmlNamespaceManager namespaceManager, ExcelWorksheet worksheet)
            : base(namespaceManager, node)
        {
            this.Worksheet = worksheet;
            // The node must carry a cache attribute, or this dereference throws.
            var cacheName = node.Attributes["cache"].Value;
            // If several caches share the name, the last one wins; if none match, Last throws.
            this.SlicerCache = EPPlusUtility.GetExcelWorkbookSlicerCaches(this.Worksheet.Workbook).Last(cache => cache.Name == cacheName);
            this.SlicerCache.Slicer = this;
        }
        #endregion
    }
}
