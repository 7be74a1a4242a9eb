/*
 * Wraps a Word application so its document changes reach this wrapper's handler; disposal unhooks
 * that handler and releases the COM object once.
 */
using System;

namespace Telrirex.Word
{
    using Word = Microsoft.Office.Interop.Word;

    partial class WordApplication
    {
        /// <summary>
        /// Wraps a running Word; its DocumentChange is raised again as this wrapper's event.
        /// </summary>
        public WordApplication(Word.Application application)
        {
            this.myApplication = application ?? throw new ArgumentNullException(nameof(application));
            this.myApplication.DocumentChange += this.Application_DocumentChange;
        }

        private void Dispose(bool disposing)
        {
            // The Disposed flag makes later calls do nothing, so the COM object is released at
            // most once here.
            if (!this.Disposed)
            {
                // Unhooked before the release, since a released COM object can no longer be used.
                this.myApplication.DocumentChange -= this.Application_DocumentChange;
                Marshal.ReleaseComObject(this.myApplication);
                this.Disposed = true;
            }
        }
    }
}
