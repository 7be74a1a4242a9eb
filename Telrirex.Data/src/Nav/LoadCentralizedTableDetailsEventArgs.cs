/*
 * Carries a table id to handlers of a centralized table-details request and returns, through
 * TableDetailsRoot, the XML root a handler sets.
 */
using System;
using System.Xml.Linq;
using GartaDex;


namespace Telrirex.Data.Nav
{
    class LoadCentralizedTableDetailsEventArgs : EventArgs
    {
        public LoadCentralizedTableDetailsEventArgs(int tableId)
        {
            TableId = tableId;
        }

        public XElement TableDetailsRoot { get; set; }
        public int TableId { get; private set; }
    }
}
