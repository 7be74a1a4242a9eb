/*
 * A table's field collection whose indexer throws InvalidFieldException for a null or unknown
 * field id instead of returning null. Use TryGetSchemaObject when a miss is expected.
 */
using GartaDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telrirex.Data
{
    [DataContract]
    internal class FieldDictionary : SchemaDictionaryBase<FieldInfo>
    {
        public override FieldInfo this[String fieldId]
        {
            get
            {
                FieldInfo field;
                if (fieldId == null || !this.TryGetSchemaObject(fieldId, out field))
                {
                    throw new InvalidFieldException(fieldId);
                }

                return field;
            }
        }

        public FieldDictionary(IEnumerable<FieldInfo> fields) : this(fields, null)
        {
        }

        public FieldDictionary(IEnumerable<FieldInfo> fields, IEqualityComparer comparer)
            : base(fields, comparer)
        {
        }
    }
}
