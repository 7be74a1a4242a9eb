using System.Runtime.Serialization;
using GartaDex;
using System;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Provides methods to access and manipulate table joins.
    /// </summary>
    [Serializable, DataContract]
    internal class TableJoin : TableLink
    {
        #region Properties

        /// <summary>
        /// Retrieves a collection of string field names over which to limit the query.
        /// </summary>
        /// <value>The collection of query field names.</value>
        [DataMember]
        public StringCollection QueryFields
        {
            // Lazily created because deserialization skips constructors and can leave the backing
            // field null.
            get { return this.myQueryFields ?? (this.myQueryFields = new StringCollection()); }
            private set { this.myQueryFields = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TableJoin"/> class.
        /// </summary>
        /// <param name="baseTableName">The ID of the base table to join, as a string.</param>
        /// <param name="joinTableName">The ID of the table to join to the base table, as a string.</param>
        public TableJoin(string baseTableName, string joinTableName)
            : base(baseTableName, joinTableName)
        { }

        #endregion

        #region TableJoin Members

        [DataMember]
        private StringCollection myQueryFields;
        #endregion
    }
}
