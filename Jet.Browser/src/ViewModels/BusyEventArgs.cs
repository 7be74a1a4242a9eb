/*
 * Carries the busy flag a data source reports; it is set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace Telrirex.Browser.ViewModels
{
    internal class BusyEventArgs : EventArgs
    {
        public bool IsBusy { get; private set; }

        public BusyEventArgs(bool isBusy)
            : this()
        {
            IsBusy = isBusy;
        }

        private BusyEventArgs()
        {
        }
    }
}
