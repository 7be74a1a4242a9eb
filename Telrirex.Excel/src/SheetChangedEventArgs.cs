/*
 * Event data holding the TelrirexRange affected by a sheet change, set once at construction.
 */
using System;

namespace Telrirex.Excel
{
    internal class SheetChangedEventArgs : EventArgs
    {
        public TelrirexRange Range { get; }

        public SheetChangedEventArgs(TelrirexRange range) : this()
        {
            Range = range;
        }

        private SheetChangedEventArgs() { }
    }
}
