/*
 * Wraps an Excel interop table behind IJetListObject. The name and total-row flag pass straight
 * through, and its ranges come back as new JetRange wrappers. Delete turns off the table's
 * AutoFilter before removing it, and Dispose releases the COM reference once.
 */
using Telrirex.Excel.Shared.Interfaces;
using System;

namespace Telrirex.Excel
{
    internal class JetListObject : IJetListObject
    {
        #region Fields

        public const int MaxNameLength = 255;

        #endregion Fields

        #region Properties

        public bool HasTotalRow
        {
            get => ListObject.ShowTotals;
            set => ListObject.ShowTotals = value;
        }

        public string Name
        {
            get => ListObject.Name;

            set => ListObject.Name = value;
        }

        /// <summary>
        /// Each read wraps the current Excel range in a new JetRange, so callers get a fresh object
        /// every time.
        /// </summary>
        public IJetRange Range => new JetRange(ListObject.Range);

        public IJetRange HeaderRowRange
        {
            get
            {
                var result = ListObject.HeaderRowRange;
                // Excel can return no header range, and null is passed on rather than wrapped.
                return result == null ? null : new JetRange(result);
            }
        }

        public IJetRange TotalRowRange
        {
            get
            {
                var result = ListObject.TotalsRowRange;
                return result == null ? null : new JetRange(result);
            }
        }

        private Microsoft.Office.Interop.Excel.ListObject ListObject { get; set; }

        private bool Disposed { get; set; } = false;

        #endregion Properties

        #region Constructors

        public JetListObject(Microsoft.Office.Interop.Excel.ListObject listObject)
        {
            // A null table is rejected here, so other members use ListObject without a null check
            // until Dispose clears it.
            this.ListObject = listObject ?? throw new ArgumentNullException(nameof(listObject));
        }

        #endregion Constructors

        #region Methods

        public void Delete()
        {
            ListObject.ShowAutoFilter = false;
            ListObject.Delete();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                // Release failures are swallowed, and the reference is cleared and Disposed set
                // either way, so later calls do nothing.
                try { Marshal.ReleaseComObject(ListObject); } catch { }

                ListObject = null;
                Disposed = true;
            }
        }

        ~JetListObject()
        {
            this.Dispose(false);
        }

        #endregion Methods
    }
}
