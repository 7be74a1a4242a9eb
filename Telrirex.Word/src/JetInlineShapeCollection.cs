/*
 * Exposes a Word InlineShapes collection as a live count, an indexer and a lazy enumeration, each
 * item wrapped in a new JetInlineShape. The collection reference is released by Dispose or the
 * finalizer, but the item wrappers it hands out are separate objects, and each must be disposed by
 * whoever receives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telrirex.Word
{
    internal class JetInlineShapeCollection : IEnumerable<JetInlineShape>, IDisposable
    {
        #region Properties

        /// <summary>
        /// Word collections start at 1, so index runs from 1 to Count; each access creates another
        /// wrapper around a new item reference.
        /// </summary>
        public JetInlineShape this[int index]
        {
            get { return new JetInlineShape(this.InlineShapeCollection[index]); }
        }

        public int Count
        {
            get { return this.InlineShapeCollection.Count;  }
        }

        private Microsoft.Office.Interop.Word.InlineShapes InlineShapeCollection { get; set; }

        #endregion

        #region Instance Members

        public JetInlineShapeCollection(Microsoft.Office.Interop.Word.InlineShapes inlineShapes)
        {
            this.InlineShapeCollection = inlineShapes ?? throw new ArgumentNullException(nameof(inlineShapes));
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Items are fetched from Word one at a time as the caller iterates, so the collection must
        /// not be disposed before enumeration ends.
        /// </summary>
        public IEnumerator<JetInlineShape> GetEnumerator()
        {
            foreach (Microsoft.Office.Interop.Word.InlineShape inlineShape in this.InlineShapeCollection)
            {
                yield return new JetInlineShape(inlineShape);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (InlineShapeCollection != null)
                {
                    Marshal.ReleaseComObject(InlineShapeCollection);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetInlineShapeCollection()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
