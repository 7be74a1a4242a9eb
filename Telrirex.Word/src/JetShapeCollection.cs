/*
 * Offers a Word Shapes collection only as an enumeration of new JetShape wrappers, with no count
 * or index. Disposing the collection releases only the collection reference; each yielded shape is
 * a separate wrapper that its receiver must dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telrirex.Word
{
    internal class JetShapeCollection : IEnumerable<JetShape>, IDisposable
    {
        #region Properties

        private Microsoft.Office.Interop.Word.Shapes ShapeCollection { get; set; }

        #endregion

        #region Instance Members

        public JetShapeCollection(Microsoft.Office.Interop.Word.Shapes shapes)
        {
            this.ShapeCollection = shapes ?? throw new ArgumentNullException(nameof(shapes));
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Lazy: shapes are read from Word as the caller advances, so the collection must outlive
        /// the enumeration.
        /// </summary>
        public IEnumerator<JetShape> GetEnumerator()
        {
            foreach (Microsoft.Office.Interop.Word.Shape shape in this.ShapeCollection)
            {
                yield return new JetShape(shape);
            }
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        /// <summary>
        /// The Disposed flag makes repeated calls do nothing after the first release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (ShapeCollection != null)
                {
                    Marshal.ReleaseComObject(ShapeCollection);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetShapeCollection()
        {
            this.Dispose(false);
        }

        #endregion

    }
}
