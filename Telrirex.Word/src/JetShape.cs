/*
 * Wraps a floating Word shape, exposing its size and position as doubles, its alternative text and
 * its wrap settings, and letting callers select or delete it; the shape reference is released by
 * Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Telrirex.Word
{
    internal class JetShape : IDisposable
    {
        #region Properties

        /// <summary>
        /// Word stores these values as single-precision floats, so a set value is narrowed and may
        /// read back slightly different, e.g. 0.1 comes back as about 0.100000001.
        /// </summary>
        public double Width
        {
            get => Convert.ToDouble(Shape.Width);
            set => Shape.Width = Convert.ToSingle(value);
        }

        public double Height
        {
            get => Convert.ToDouble(Shape.Height);
            set => Shape.Height = Convert.ToSingle(value);
        }

        public double Top
        {
            get => Convert.ToDouble(Shape.Top);
            set => Shape.Top = Convert.ToSingle(value);
        }

        public double Left
        {
            get => Convert.ToDouble(Shape.Left);
            set => Shape.Left = Convert.ToSingle(value);
        }

        public string AlternativeText
        {
            // Any exception from Word while reading the text is swallowed and reported as null, so
            // null can mean either no text or a failed read.
            get
            {
                try
                {
                    return this.Shape.AlternativeText;
                }
                catch 
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Each read wraps a new WrapFormat reference that the caller must dispose.
        /// </summary>
        public JetWrapFormat WrapFormat
        {
            get { return new JetWrapFormat(this.Shape.WrapFormat); }
        }

        private Microsoft.Office.Interop.Word.Shape Shape { get; set; }

        #endregion

        #region Instance Members

        public JetShape(Microsoft.Office.Interop.Word.Shape shape)
        {
            this.Shape = shape ?? throw new ArgumentNullException("shape");
        }

        #endregion

        #region Methods

        public void Select()
        {
            this.Shape.Select(Type.Missing);
        }

        public void Delete()
        {
            this.Shape.Delete();
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (Shape != null)
                {
                    Marshal.ReleaseComObject(Shape);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetShape()
        {
            this.Dispose(false);
        }

        #endregion

    }
}
