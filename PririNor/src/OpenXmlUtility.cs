using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using JetBrains.Annotations;
using GartaDex;

namespace PririNor
{
    [UsedImplicitly]
    internal static class OpenXmlUtility
    {
        /// <summary>
        /// Root element name that marks a log part. AddLogToWorkbook writes under it and
        /// TryGetLogFromWorkbook searches for it, so both must keep the same value.
        /// </summary>
        public const string NimbusLogRootElementName = "NimbusLog";
        private const string ReportPartId = "JetReportPart";
        private const string NimbusLogPartId = "JetReportLogPart";
        internal const string JetAddin = "BelroTia.xlam";

        /// <summary>
        /// Stores the report as an XML part within the workbook.
        /// </summary>
        [UsedImplicitly]
        public static void AddReportToWorkbook(Stream workbookStream, string xml, string modelType)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");
            if (String.IsNullOrEmpty(xml)) throw new ArgumentNullException("xml");

            // The wrapper is opened writable because the old report part is deleted and a new one
            // added to the same stream.
            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, true))
            {
                AddPartToDocument(ReportPartId, modelType, documentWrapper.Document, xml);

                // Runs inside the using block so it acts on the document before the wrapper is
                // disposed.
                PririNor.EPPlus.EPPlusUtility.OpenXMLClose(documentWrapper.Document);
            }
        }
        /// <summary>
        /// Stores the report log as an XML part within the workbook.
        /// </summary>
        [UsedImplicitly]
        public static void AddLogToWorkbook(Stream workbookStream, string xml)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");
            if (String.IsNullOrEmpty(xml)) throw new ArgumentNullException("xml");

            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, true))
            {
                AddPartToDocument(NimbusLogPartId, NimbusLogRootElementName, documentWrapper.Document, xml);

                PririNor.EPPlus.EPPlusUtility.OpenXMLClose(documentWrapper.Document);
            }
        }
        /// <summary>
        /// Retrieves the first part of a given type found in the workbook. If
        /// the part is not found this method returns false and xml is set to String.Empty.
        /// </summary>
        /// <param name="xml">The first xml part of the specified type found in the workbook.</param>
        [UsedImplicitly]
        public static bool TryGetReportFromWorkbook(Stream workbookStream, out string xml, string modelType)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");

            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, false))
            {
                string modelPartId;
                // The lookup is by root element name only, since a null desired id never equals a
                // part id. A report is therefore found only when its XML root is named after
                // modelType.
                return TryGetCustomPart(documentWrapper.Document, modelType, null, out modelPartId, out xml);
            }
        }
        [UsedImplicitly]
        public static bool TryGetLogFromWorkbook(string workbookPath, out string xml)
        {
            if (String.IsNullOrEmpty(workbookPath)) throw new ArgumentNullException("workbookPath");
            if (!File.Exists(workbookPath)) throw new FileNotFoundException("Workbook not found at '" + workbookPath + "'.", workbookPath);

            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookPath, false))
            {
                string modelPartId;
                return TryGetCustomPart(documentWrapper.Document, NimbusLogRootElementName, null, out modelPartId, out xml);
            }
        }
        /// <summary>
        /// Determines whether or not the specified workbook has references other than the jet report engine addin and content.types.xml which Excel contains but are NOT needed inside a workbook.
        /// For further information on this see http://msdn.microsoft.com/en-us/library/documentformat.openxml.spreadsheet.externalreferences.aspx.
        /// </summary>
        [UsedImplicitly]
        public static bool WorkbookContainsImpermissibleExternalReferences(Stream workbookStream)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");

            // The stream is opened writable even though this method only counts references.
            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, true))
            {
                var externalReferences = documentWrapper.Document.WorkbookPart.Workbook.ExternalReferences;
                // A missing ExternalReferences element counts as zero references.
                int externalReferenceChildrenCount = externalReferences == null ? 0 : externalReferences.Count();

                int defaultExpectedReferences;
                ExternalWorkbookPart jetAddinPart;
                // A link to the add-in is the one reference allowed. Example: two references with
                // the add-in part present give 2 > 1, so the result is true; one reference and no
                // add-in part give 1 > 0, also true.
                defaultExpectedReferences = TryGetJetAddinPart(documentWrapper.Document, out jetAddinPart) ? 1 : 0;

                return externalReferenceChildrenCount > defaultExpectedReferences;
            }
        }
        /// <summary>
        /// Stores an XML part within the workbook.
        /// </summary>
        [UsedImplicitly]
        public static void AddPartToWorkbook(Stream workbookStream, string xmlPart, string partName)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");
            if (String.IsNullOrEmpty(xmlPart)) throw new ArgumentNullException("xmlPart");
            if (String.IsNullOrEmpty(partName)) throw new ArgumentNullException("partName");

            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, true))
            {
                // The part id is the name plus "Part", and the name is also used as the root
                // element that identifies the part when it is read back.
                AddPartToDocument(partName + "Part", partName, documentWrapper.Document, xmlPart);

                PririNor.EPPlus.EPPlusUtility.OpenXMLClose(documentWrapper.Document);
            }
        }
        /// <summary>
        /// Retrieves the first part of a given name found in the workbook. If
        /// the part is not found this method returns false and xml is set to String.Empty.
        /// </summary>
        /// <param name="xml">The first xml part of the specified type found in the workbook.</param>
        [UsedImplicitly]
        public static bool TryGetPartFromWorkbook(Stream workbookStream, string partName, out string xml)
        {
            if (workbookStream == null) throw new ArgumentNullException("workbookStream");
            if (String.IsNullOrEmpty(partName)) throw new ArgumentNullException("partName");

            using (var documentWrapper = new SpreadsheetDocumentWrapper(workbookStream, false))
            {
                string modelPartId;
                return TryGetCustomPart(documentWrapper.Document, partName, null, out modelPartId, out xml);
            }
        }
        /// <summary>
        /// Replaces every custom part whose id equals partId or whose root element equals
        /// rootElementName, then adds a single new part with that id. The XML is written as given;
        /// its root is not checked against rootElementName.
        /// </summary>
        private static void AddPartToDocument(string partId, string rootElementName, SpreadsheetDocument document, string xml)
        {
            // Clean out any existing parts, we want one part for each modelType.
            string existingModelTypePartId;
            string existingModelTypeXml;
            // Loops until no match is left, so duplicate parts from earlier saves are all removed.
            // Each pass searches again from the newest part.
            while (TryGetCustomPart(document, rootElementName, partId, out existingModelTypePartId, out existingModelTypeXml))
            {
                try
                {
                    // A second InvalidOperationException from the retry is not caught and reaches
                    // the caller.
                    document.WorkbookPart.DeletePart(existingModelTypePartId);
                }
                catch (InvalidOperationException)
                {
                    // If we can't delete the part try once more.
                    document.WorkbookPart.DeletePart(existingModelTypePartId);
                }
            }

            // Inject the model part. 
            var modelPart = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml, partId);
            using (var memoryStream = new MemoryStream())
            {
                // The writer is left undisposed on purpose: disposing it would close the memory
                // stream before FeedData reads it.
                var writer = new StreamWriter(memoryStream, Encoding.UTF8);
                writer.Write(xml);
                writer.Flush();
                // Rewinds the stream so FeedData reads from the start rather than from the end of
                // the written data.
                memoryStream.Position = 0;
                modelPart.FeedData(memoryStream);
            }
        }
        private static bool TryGetJetAddinPart(SpreadsheetDocument document, out ExternalWorkbookPart workbookPart)
        {
            var workbookParts = document.WorkbookPart.GetPartsOfType<ExternalWorkbookPart>();
            workbookPart = workbookParts.FirstOrDefault(p => p.ExternalRelationships.Any(IsJetAddin));

            return workbookPart != null;
        }
        private static bool IsJetAddin(ExternalRelationship externalRelationship)
        {
            // Compares the end of the URI with the add-in file name. The comparison is
            // case-sensitive, so a link that differs only in letter case is not counted as the
            // add-in.
            return externalRelationship.Uri.ToString().EndsWith(JetAddin);
        }
        /// <summary>
        /// Returns the newest matching custom part. It matches when the relationship id equals
        /// desiredPartId or when the XML root's local name equals rootElementName; the namespace is
        /// ignored. When nothing matches, partId and xml are left empty.
        /// </summary>
        private static bool TryGetCustomPart(SpreadsheetDocument document, string rootElementName, string desiredPartId, out string partId, out string xml)
        {
            partId = xml = String.Empty;

            // Get the most recently added part.
            foreach (var customXmlPart in document.WorkbookPart.GetPartsOfType<CustomXmlPart>().Reverse())
            {
                using (var stream = customXmlPart.GetStream())
                {
                    try
                    {
                        // Get what Excel calls the part identifier.
                        partId = document.WorkbookPart.GetIdOfPart(customXmlPart);

                        // Parse the XML and see if root element in the XML matches the ModelType.
                        var xDoc = XDocument.Load(stream);

                        // A part whose root does not match is skipped, and the search goes on to
                        // older parts.
                        if ((desiredPartId == partId) || (xDoc.Root.Name.LocalName == rootElementName))
                        {
                            // The XML is returned without formatting, so whitespace may differ
                            // from what was stored.
                            xml = xDoc.ToString(SaveOptions.DisableFormatting);
                            return true;
                        }
                    }
                    catch (System.IO.IsolatedStorage.IsolatedStorageException)
                    {
                        // ignore, if when pasting stream becomes unreadable for some reason - we can't do anything about that.
                    }
                }
            }

            // Only IsolatedStorageException is swallowed. Malformed XML makes XDocument.Load throw
            // XmlException, which ends the search and reaches the caller.
            return false;
        }
    }
}
