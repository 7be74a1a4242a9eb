/*
 * Wraps an Excel ribbon COM object. Invalidation requests go through
 * ExcelThreadUtility.InvokeIfRequired, and the COM reference is released on disposal.
 */
using System;
using System.Runtime.InteropServices;
using GartaDex;

namespace Telrirex.Excel
{
    class RibbonUI : IDisposable
    {
        private IRibbonUI Ribbon { get; }

        public RibbonUI(IRibbonUI ribbon)
        {
            Ribbon = ribbon;
        }

        public void Invalidate()
        {
            ExcelThreadUtility.InvokeIfRequired(Ribbon.Invalidate, false);
        }

        /// <summary>
        /// doEvents is passed on to InvokeIfRequired, while Invalidate always passes false.
        /// </summary>
        public void InvalidateControl(string controlId, bool doEvents = false)
        {
            ExcelThreadUtility.InvokeIfRequired(() => Ribbon.InvalidateControl(controlId), doEvents);
        }

        private bool Disposed { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag turns repeat calls into no-ops. The COM release runs only from
        /// Dispose, never from the finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }
            if (disposing)
            {
                Marshal.ReleaseComObject(Ribbon);
            }
            Disposed = true;
        }

        ~RibbonUI()
        {
            Dispose(false);
        }
    }
}
