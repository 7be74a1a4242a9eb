// Stand-in for Word's Application object (part of the Word interop stand-in): an in-memory Word that
// keeps its documents in this process. Clipboard stands in for the Windows clipboard that Excel's Copy
// and CopyPicture fill: a block of cell values (object[,]) pastes as a table, a picture
// (System.Drawing.Image) as an inline picture, anything else as its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass : Application, Documents
    {
        private readonly List<DocumentClass> myDocuments = new List<DocumentClass>();
        private DocumentClass myActive;

        public static object Clipboard { get; set; }

        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;

        public Documents Documents => this;

        public Document ActiveDocument => myActive ?? throw new COMException("This command is not available because no document is open.");

        public Selection Selection => myActive?.Selection;

        public int Count => myDocuments.Count;

        public IEnumerator GetEnumerator() => myDocuments.ToList().GetEnumerator();

        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            return Activate(new DocumentClass(this, "Document" + (myDocuments.Count + 1)), true);
        }

        /// <summary>
        /// The file must exist; its Word content is not read, so the document opens empty.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string path = (string)FileName;
            if (!File.Exists(path))
            {
                throw new COMException("Sorry, we couldn't find your file.");
            }

            return Activate(new DocumentClass(this, Path.GetFileName(path)), true);
        }

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (DocumentClass document in myDocuments.ToList())
            {
                document.Close(SaveChanges);
            }
        }

        internal DocumentClass Activate(DocumentClass document, bool isNew = false)
        {
            if (isNew)
            {
                myDocuments.Add(document);
            }

            if (myActive != document)
            {
                myActive = document;
                DocumentChange?.Invoke();
            }

            return document;
        }

        internal void Remove(DocumentClass document)
        {
            myDocuments.Remove(document);
            if (myActive == document)
            {
                myActive = myDocuments.LastOrDefault();
                DocumentChange?.Invoke();
            }
        }
    }
}
