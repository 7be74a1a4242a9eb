/*
 * Wraps a Word.Application COM object to count the open documents, read the active document, open
 * files hidden and quit Word. Every member reaches Word through the private Application property,
 * which throws ObjectDisposedException once Disposed is set. Each Documents collection fetched
 * here is released with Marshal.ReleaseComObject in a finally block, so its COM reference is
 * dropped even when a call fails. Most reads catch COM errors and return null or 0. Quit closes
 * Word and then disposes this wrapper, so the instance cannot be used afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GartaDex;

namespace Telrirex.Word
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// A wrapper to Word.Application
    /// </summary>
    partial class WordApplication : IDisposable
    {
        private Word.Application myApplication;

        public event EventHandler DocumentChange;

        #region Public Properties

        public Word.Documents Documents
        {
            get
            {
                try
                {
                    // The collection is returned without being released, so the caller holds this
                    // COM reference. Any failure, including a disposed wrapper, yields null.
                    return Application.Documents;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the number of open documents. If no documents are open then 0 will be returned.
        /// </summary>
        public int DocumentCount
        {
            get
            {
                Word.Documents documents = null;
                try
                {
                    documents = Application.Documents;
                    // RefreshDocuments enumerates the collection and releases each Document
                    // reference that the enumeration creates.
                    RefreshDocuments();

                    return (Application.Documents != null)
                        ? documents.Count : 0;
                }
                catch
                {
                    return 0;
                }
                finally 
                {
                    // The finally block runs after the count has been read, so the value is
                    // returned before the collection is released.
                    if (documents != null)
                        Marshal.ReleaseComObject(documents);
                }
            }
        }

        public JetDocument ActiveDocument
        {
            get
            {
                try
                {
                    // Reading ActiveDocument while no document is open raises a COM error, which
                    // is caught here so the property returns null.
                    if (Application.ActiveDocument != null)
                        return new JetDocument(Application.ActiveDocument);
                }
                catch { }

                return null;
            }
        }

        #endregion //Public Properties

        #region Private Properties

        private Word.Application Application
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("WordApplication");
                
                return this.myApplication;
            }
        }

        #endregion //Private Properties

        #region Ctor.

        #region Public Methods / Constructors

        /// <summary>
        /// Starts a new Word process through interop and passes it to the constructor that takes an
        /// existing Word.Application.
        /// </summary>
        public WordApplication()
            : this(new Word.Application())
        {
        }

        #endregion //Public Methods / Constructors

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the specified document, and returns an object representing it as a JetDocument
        /// </summary>
        public JetDocument OpenDocument(string documentPath)
        {
            Word.Documents documents = null;
            // Documents.Open takes its COM optional parameters by reference as objects.
            // Missing.Value keeps Word's defaults, and isVisible fills the twelfth slot, Visible,
            // so the document opens hidden.
            object fileName = documentPath;
            object missing = Missing.Value;
            object isVisible = false;

            try
            {
                // The path is checked before Word is touched, so a missing file raises
                // FileNotFoundException rather than a COM error.
                if (!File.Exists(documentPath))
                    throw new FileNotFoundException();

                documents = Application.Documents;

                return new JetDocument(
                    documents.Open(
                        ref fileName, ref missing,
                        ref missing, ref missing,
                        ref missing, ref missing,
                        ref missing, ref missing,
                        ref missing, ref missing,
                        ref missing, ref isVisible,
                        ref missing, ref missing,
                        ref missing, ref missing)
                );
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                if (documents != null)
                    Marshal.ReleaseComObject(documents);
            }
        }

        /// <summary>
        /// Quits the Word Application
        /// </summary>
        public void Quit()
        {
            try
            {
                // The three Missing values leave SaveChanges, OriginalFormat and RouteDocument at
                // Word's defaults. A failure is logged, and Dispose still runs in the finally
                // block.
                Application.Quit(Missing.Value,
                    Missing.Value, Missing.Value);
            }
            catch (Exception error) { JetLogger.Instance.Log(error); }
            finally
            {
                this.Dispose();
            }
        }

        #endregion

        #region Private Methods

        private void RefreshDocuments()
        {
            Word.Documents documents = null;
            try
            {
                documents = Application.Documents;
                // Each Document that foreach produces is a separate COM reference, so it is
                // released at once. Any error ends the refresh quietly.
                foreach (Word.Document document in documents)
                    Marshal.ReleaseComObject(document);
            }
            catch { return;  }
            finally
            {
                if (documents != null)
                    Marshal.ReleaseComObject(documents);
            }
        }

        private void Application_DocumentChange()
        {
            this.OnDocumentChange();
        }

        private void OnDocumentChange()
        {
            // The null check skips raising the event when nothing has subscribed.
            if (DocumentChange != null)
                DocumentChange(this, EventArgs.Empty);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Set during disposal and checked by the Application getter, so any use after Dispose or
        /// Quit throws.
        /// </summary>
        private bool Disposed
        {
            get;
            set;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize stops the finalizer from running cleanup a second time after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region FinalizeEvent

        ~WordApplication()
        {
            // The finalizer passes false, which tells Dispose(bool) that it was reached from
            // finalization rather than from an explicit Dispose call.
            this.Dispose(false);            
        }

        #endregion
    }
}
