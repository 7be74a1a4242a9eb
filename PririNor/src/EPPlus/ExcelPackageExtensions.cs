/*
 * Finds which external link of a workbook points at the add-in by walking the package: each
 * externalReference's r:id names a relationship of the workbook part, that relationship leads to
 * the external link part, and that part's own relationships name the linked file. The first link
 * whose target ends with the add-in's name wins, and its 1-based position in the list becomes the
 * id.
 */
using System.Linq;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Packaging;

namespace PririNor.EPPlus
{
    internal static class ExcelPackageExtensions
    {
        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// The number of the workbook's external link to the add-in, as formulas write it ("[1]!NL").
        /// Links are numbered in the order of the workbook's externalReferences.
        /// </summary>
        public static bool TryGetJetLinkId(ExcelPackage package, out int linkId)
        {
            linkId = 0;
            var namespaceManager = new XmlNamespaceManager(package.Workbook.WorkbookXml.NameTable);
            namespaceManager.AddNamespace("d", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            var references = package.Workbook.WorkbookXml.SelectNodes("//d:externalReferences/d:externalReference", namespaceManager).Cast<XmlElement>().ToList();
            if (references.Count == 0)
                return false;

            object workbookPart = PackageParts.GetWorkbookPart(package.Workbook);
            for (int i = 0; i < references.Count; i++)
            {
                string id = references[i].GetAttribute("id", RelationshipsNamespace);
                var relationship = (ZipPackageRelationship)EPPlusUtility.InvokeMethod(workbookPart.GetType(), workbookPart, "GetRelationship", new object[] { id }, new[] { typeof(string) });
                // A reference whose id names no relationship is skipped but still counts in the
                // numbering, since i keeps advancing.
                if (relationship == null)
                    continue;

                object linkPart = PackageParts.GetPart(package, PackageParts.Resolve(relationship.SourceUri, relationship.TargetUri));
                var targets = (System.Collections.Generic.IEnumerable<ZipPackageRelationship>)EPPlusUtility.InvokeMethod(linkPart.GetType(), linkPart, "GetRelationships", null, System.Type.EmptyTypes);
                if (targets.Any(t => t.TargetUri.OriginalString.EndsWith(OpenXmlUtility.JetAddin)))
                {
                    // Positions count from 1, so the second reference gives "[2]".
                    linkId = i + 1;
                    return true;
                }
            }

            return false;
        }
    }
}
