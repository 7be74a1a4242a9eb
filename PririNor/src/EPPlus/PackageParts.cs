using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Packaging;

namespace PririNor.EPPlus
{
    /// <summary>
    /// Reads and writes workbook parts that EPPlus does not model (slicers, slicer caches, pivot
    /// cache records). EPPlus keeps its part objects internal, so they are reached by reflection.
    /// </summary>
    internal static class PackageParts
    {
        public static object GetWorkbookPart(ExcelWorkbook workbook) => EPPlusUtility.GetProperty(typeof(ExcelWorkbook), workbook, "Part");

        public static object GetWorksheetPart(ExcelWorksheet worksheet) => EPPlusUtility.GetProperty(typeof(ExcelWorksheet), worksheet, "Part");

        /// <summary>
        /// The parts a part points to through relationships of the given type, in relationship
        /// order.
        /// </summary>
        public static IEnumerable<object> GetRelatedParts(object part, string relationshipType)
        {
            var relationships = (IEnumerable<ZipPackageRelationship>)EPPlusUtility.InvokeMethod(part.GetType(), part, "GetRelationshipsByType", new object[] { relationshipType }, new[] { typeof(string) });
            object package = EPPlusUtility.GetProperty(part.GetType(), part, "Package");
            foreach (ZipPackageRelationship relationship in relationships.ToList())
            {
                Uri target = Resolve(relationship.SourceUri, relationship.TargetUri);
                if ((bool)EPPlusUtility.InvokeMethod(package.GetType(), package, "PartExists", new object[] { target }, new[] { typeof(Uri) }))
                    yield return EPPlusUtility.InvokeMethod(package.GetType(), package, "GetPart", new object[] { target }, new[] { typeof(Uri) });
            }
        }

        public static object GetPart(ExcelPackage package, Uri partUri)
        {
            return EPPlusUtility.InvokeMethod(package.Package.GetType(), package.Package, "GetPart", new object[] { partUri }, new[] { typeof(Uri) });
        }

        public static XmlDocument LoadXml(object part)
        {
            var stream = (MemoryStream)EPPlusUtility.InvokeMethod(part.GetType(), part, "GetStream", null, Type.EmptyTypes);
            var document = new XmlDocument();
            stream.Position = 0;
            document.Load(stream);
            return document;
        }

        public static void SaveXml(object part, XmlDocument document)
        {
            var stream = (MemoryStream)EPPlusUtility.InvokeMethod(part.GetType(), part, "GetStream", new object[] { FileMode.Create, FileAccess.Write }, new[] { typeof(FileMode), typeof(FileAccess) });
            document.Save(stream);
        }

        /// <summary>
        /// A relationship target relative to the folder of its source part.
        /// </summary>
        public static Uri Resolve(Uri source, Uri target)
        {
            if (target.IsAbsoluteUri || target.OriginalString.StartsWith("/"))
                return target;

            var resolved = new Uri(new Uri("http://package" + (source?.OriginalString ?? "/")), target);
            return new Uri(resolved.AbsolutePath, UriKind.Relative);
        }
    }
}
