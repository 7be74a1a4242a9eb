/*
 * Event data with a Cancel flag that handlers can set after construction.
 */
using System;

namespace Telrirex.Excel
{
    internal class CancelableEventArgs : EventArgs
    {
        public bool Cancel { get; set; }

        public CancelableEventArgs(bool cancel)
        {
            Cancel = cancel;
        }
    }
}
