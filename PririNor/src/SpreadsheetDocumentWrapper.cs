/*
 * Opens an Open XML spreadsheet from a stream or a file path, then enumerates the workbook's
 * custom XML parts right after opening, and disposes the document once through a guarded Dispose.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace PririNor
{
    public class SpreadsheetDocumentWrapper : IDisposable
    {
        public SpreadsheetDocument Document { get; private set; }

        public SpreadsheetDocumentWrapper(Stream workbookStream, bool isEditable)
        {
            Document = SpreadsheetDocument.Open(workbookStream, isEditable);
            // Runs after Document is assigned so the workbook part can be reached; the
            // null-conditional calls skip it when there is no WorkbookPart.
            PreCallCustomPartsInDocument();
        }
        public SpreadsheetDocumentWrapper(string filePath, bool isEditable)
        {
            Document = SpreadsheetDocument.Open(filePath, isEditable);
            PreCallCustomPartsInDocument();
        }

        private void PreCallCustomPartsInDocument()
        {
            try
            {
                //the below call seems to load all custom xml parts
                Document?.WorkbookPart?.GetPartsOfType<CustomXmlPart>();
            }
            catch (InvalidOperationException)
            {
                //sometimes there are invalid parts which throw InvalidOperationException, but no harm, and we can ignore this.
            }
        }

        #region Dispose Pattern

        private bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so Document is disposed at most once.
            if (Disposed) return;

            // When disposing is false, Document is left untouched and only the flag is set.
            if (disposing)
            {
                Document?.Dispose();
            }

            Disposed = true;
        }

        #endregion
    }
}
