/*
 * Wraps a Word inline shape, exposing its size and alternative text read-only, converting it to a
 * floating shape or deleting it; the COM reference is released once by Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Word
{
    internal class JetInlineShape : IDisposable
    {
        #region Properties

        public double Width
        {
            get { return this.InlineShape.Width; }
        }

        public double Height
        {
            get { return this.InlineShape.Height; }
        }

        public string AlternativeText
        {
            get { return this.InlineShape.AlternativeText; }
        }

        private Microsoft.Office.Interop.Word.InlineShape InlineShape { get; set; }

        #endregion

        #region Instance Members

        public JetInlineShape(Microsoft.Office.Interop.Word.InlineShape inlineShape)
        {
            this.InlineShape = inlineShape ?? throw new ArgumentNullException("inlineShape");
        }

        #endregion

        #region Methods

        /// <summary>
        /// The returned JetShape holds its own reference and must be disposed by the caller; this
        /// wrapper keeps the original inline shape reference until it is disposed.
        /// </summary>
        public JetShape ConvertToShape()
        {
            return new JetShape(this.InlineShape.ConvertToShape());
        }

        /// <summary>
        /// Removes the shape from the document but leaves the reference held here, so Dispose is
        /// still needed.
        /// </summary>
        public void Delete()
        {
            this.InlineShape.Delete();
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (InlineShape != null)
                {
                    Marshal.ReleaseComObject(InlineShape);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetInlineShape()
        {
            this.Dispose(false);
        }

        #endregion


    }
}
