/*
 * Event data that carries a filter string for excluding closing dates; the filter is empty by
 * default.
 */
using System;

namespace Telrirex.Data.Nav
{
    internal class ExcludeClosingDatesFilterRequestedEventArgs : EventArgs
    {
        public string ExcludeClosingDatesFilter { get; set; } = string.Empty;
    }
}
