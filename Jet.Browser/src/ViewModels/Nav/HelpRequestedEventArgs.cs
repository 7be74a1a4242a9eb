/*
 * Carries the target of a help request: a table number, plus a field number only when help is
 * asked for a specific field, so a null FieldNumber means table-level help.
 */
using System;

namespace Telrirex.Browser.ViewModels.Nav
{
    class HelpRequestedEventArgs : EventArgs
    {
        public int TableNumber { get; private set; }
        public int? FieldNumber { get; private set; }

        public HelpRequestedEventArgs(int tableNumber)
            : this()
        {
            TableNumber = tableNumber;
        }

        /// <summary>
        /// Chains to the table constructor, so both numbers are set.
        /// </summary>
        public HelpRequestedEventArgs(int tableNumber, int fieldNumber)
            : this(tableNumber)
        {
            FieldNumber = fieldNumber;
        }

        private HelpRequestedEventArgs()
        {
            // Do not use default constructor.
        }
    }
}
