/*
 * A name- and caption-indexed set of TableInfo objects that declares AdoTableInfo as a known type,
 * so serialized dictionaries can contain it. The indexer replaces the base
 * ArgumentOutOfRangeException with InvalidTableException carrying the requested id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Telrirex.Data.Ado;
using GartaDex;

namespace Telrirex.Data
{
    [DataContract]
    [KnownType(typeof(AdoTableInfo))]
    internal class TableDictionary : SchemaDictionaryBase<TableInfo>
    {
        #region Constructors

        public TableDictionary(IEnumerable<TableInfo> tables)
            : this(tables, null)
        { }

        public TableDictionary(IEnumerable<TableInfo> tables, IEqualityComparer comparer)
            : base(tables, comparer)
        { }

        #endregion

        #region Properties

        public override TableInfo this[string tableId]
        {
            get
            {
                TableInfo table;
                // Null, empty and unknown ids all end in InvalidTableException, because
                // TryGetSchemaObject also rejects empty ids.
                if (tableId != null && TryGetSchemaObject(tableId, out table))
                    return table;
                throw new InvalidTableException(tableId);
            }
        }

        #endregion
    }
}
