using System;
using System.Collections.Generic;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Local
{
    /// <summary>
    /// Contains information for prefetch table data events
    /// </summary>
    internal class PrefetchTableDataEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the query triggering the event
        /// </summary>
        public IQuery Query { get; private set; }

        /// <summary>
        /// Gets the name of the company
        /// </summary>
        public string Company { get; private set; }

        /// <summary>
        /// Gets or sets the results of the query
        /// </summary>
        public object[,] Results { get; set; }

        /// <summary>
        /// Gets or sets the table's primary key
        /// </summary>
        public string[] PrimaryKey { get; set; }

        /// <summary>
        /// Gets or sets the metadata of fields from the prefetched table
        /// </summary>
        public List<FieldInfo> TableFields { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// TableFields starts empty so handlers can add to it without a null check.
        /// </summary>
        public PrefetchTableDataEventArgs(IQuery query, string company)
            : this()
        {
            Query = query;
            Company = company;
            TableFields = new List<FieldInfo>();
        }

        private PrefetchTableDataEventArgs()
        {
        }

        #endregion
    }
}
