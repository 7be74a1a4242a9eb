/*
 * Wraps the Word selection for reading its bounds, pasting the clipboard into it either as RTF or
 * with the source formatting kept, and deleting it; the selection reference is released by Dispose
 * or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using GartaDex;
using Microsoft.Office.Interop.Word;

namespace Telrirex.Word
{
    internal class JetSelection : IDisposable
    {
        #region Properties

        public long Start
        {
            get { return Selection.Start; }
        }

        public long End
        {
            get { return Selection.End; }
        }

        private Microsoft.Office.Interop.Word.Selection Selection { get; }

        #endregion

        #region Instance Members

        public JetSelection(Microsoft.Office.Interop.Word.Selection selection)
        {
            this.Selection = selection ?? throw new ArgumentNullException("selection");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the data type is given, forcing the clipboard to be pasted as RTF; every other
        /// PasteSpecial argument is Type.Missing and takes Word's default.
        /// </summary>
        public void PasteSpecialRtf()
        {
            JetLogger.Instance.Log();
            this.Selection.PasteSpecial(
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                WdPasteDataType.wdPasteRTF,
                Type.Missing,
                Type.Missing);
        }

        public void PasteAndFormatOriginal()
        {
            JetLogger.Instance.Log();
            // Keeps the formatting the clipboard content had at its source rather than taking the
            // formatting around the selection.
            Selection.PasteAndFormat(WdRecoveryType.wdFormatOriginalFormatting);
        }

        public void Delete()
        {
            // Missing unit and count let Word apply its default deletion to the selection.
            Selection.Delete(Type.Missing, Type.Missing);
        }

        #endregion

        #region IDispose

        private bool Disposed { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (Selection != null)
                {
                    Marshal.ReleaseComObject(Selection);
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~JetSelection()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
