/*
 * Wraps a shape's Word wrap format so its wrap type can be read and set through the project's own
 * WrapType enum; the reference is released by Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrirex.Word
{
    internal class JetWrapFormat : IDisposable
    {
        #region Properties

        /// <summary>
        /// Both casts map by underlying number, so each WrapType member must carry the same value
        /// as the WdWrapType member it stands for.
        /// </summary>
        public WrapType Type
        {
            get { return (WrapType)(this.WrapFormat.Type); }
            set { this.WrapFormat.Type = (Microsoft.Office.Interop.Word.WdWrapType) value; }
        }

        private Microsoft.Office.Interop.Word.WrapFormat WrapFormat { get; }

        #endregion

        #region Instance Members

        public JetWrapFormat(Microsoft.Office.Interop.Word.WrapFormat wrapFormat)
        {
            this.WrapFormat = wrapFormat ?? throw new ArgumentNullException(nameof(wrapFormat));
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (WrapFormat != null)
                {
                    Marshal.ReleaseComObject(WrapFormat);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetWrapFormat()
        {
            this.Dispose(false);
        }

        #endregion


    }
}
