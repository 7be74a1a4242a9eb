using System;
using System.Windows.Forms;

namespace Telrirex.Scheduler.Forms
{
    /// <summary>
    /// Shows the wait cursor until disposed, then the cursor shown before.
    /// </summary>
    internal sealed class WaitCursor : IDisposable
    {
        private readonly Cursor myPrevious = Cursor.Current;

        public WaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = myPrevious;
        }
    }
}
