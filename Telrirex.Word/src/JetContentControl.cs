/*
 * Wraps a Word content control in a disposable class that passes tag, title and lock settings
 * straight through, hands out its range as a new JetRange, and can delete the control, set its
 * placeholder text or bind it to a custom XML part. The COM reference taken in the constructor is
 * released once, by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Word
{
    internal class JetContentControl : IDisposable
    {
        #region Properties

        public string Tag
        {
            get { return this.ContentControl.Tag; }
            set { this.ContentControl.Tag = value; }
        }

        public string Title
        {
            get { return this.ContentControl.Title; }
            set { this.ContentControl.Title = value; }
        }

        /// <summary>
        /// Each read builds a new JetRange around a fresh range reference, so the caller owns and
        /// should dispose each one, as Delete does.
        /// </summary>
        public JetRange Range
        {
            get { return new JetRange(this.ContentControl.Range); }
        }

        /// <summary>
        /// Maps to LockContents, which blocks editing of the contents; LockControl below maps to
        /// LockContentControl, which blocks deleting the control itself.
        /// </summary>
        public bool LockContent
        {
            get { return this.ContentControl.LockContents; }
            set { this.ContentControl.LockContents = value; }
        }

        public bool LockControl
        {
            get { return this.ContentControl.LockContentControl; }
            set { this.ContentControl.LockContentControl = value; }
        }

        private Microsoft.Office.Interop.Word.ContentControl ContentControl { get; set; }

        #endregion

        #region Instance Members

        public JetContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl)
        {
            this.ContentControl = contentControl ?? throw new ArgumentNullException("contentControl");
        }

        #endregion

        #region Functions

        /// <summary>
        /// With deleteContents true the range text is cleared first and the control is then
        /// removed; with false only the control goes and its contents stay in the document, because
        /// Word's own DeleteContents argument is always passed false.
        /// </summary>
        public void Delete(bool deleteContents = false)
        {
            if (deleteContents)
            {
                using (JetRange range = this.Range)
                {
                    range.Delete();
                }
            }

            this.ContentControl.Delete(false);
        }

        public void SetPlaceholderText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // The null building block and range leave Word to use the given text as the
            // placeholder; an empty string passes the null check above.
            this.ContentControl.SetPlaceholderText(null, null, text);
        }

        /// <summary>
        /// Binds the control to the node the XPath selects in the part, so that it shows the node's value.
        /// </summary>
        public void SetXmlMapping(string xpath, Microsoft.Office.Core.CustomXMLPart part)
        {
            this.ContentControl.XMLMapping.SetMapping(xpath, Source: part);
        }
        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (ContentControl != null)
                {
                    Marshal.ReleaseComObject(ContentControl);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetContentControl()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
