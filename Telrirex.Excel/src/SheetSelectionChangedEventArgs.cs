/*
 * Event data holding the TelrirexRange of a changed selection, set once through its only public
 * constructor.
 */
using System;

namespace Telrirex.Excel
{
    internal class SheetSelectionChangedEventArgs : EventArgs
    {
        public TelrirexRange Range { get; }

        public SheetSelectionChangedEventArgs(TelrirexRange range) : this()
        {
            Range = range;
        }

        private SheetSelectionChangedEventArgs() { }
    }
}
