/*
 * Represents one record, addressed by a table handle and a record handle, whose key alone decides
 * equality. Field values are fetched on demand through the GetFieldCallback and cached per
 * NavFieldInfo, except that FlowField values are refetched on every read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Nav
{
    [DataContract(Namespace = JetData.JetDataNamespace)]
    internal class NavRecord
    {
        private Dictionary<NavFieldInfo, object> myFieldValues;

        [DataMember(Name = "h"), ReadOnlyOutput]
        public int Handle { get; set; }
        [DataMember(Name = "h1"), ReadOnlyOutput]
        public int TableHandle { get; set; }
        [DataMember(Name = "key")]
        public RecordKey Key { get; private set; }

        /// <summary>
        /// A read calls GetField(TableHandle, Handle, field) for any uncached field and for every
        /// FlowField, and caches the result before returning it. Setting a value only updates the
        /// cache, so a later FlowField read overwrites it.
        /// </summary>
        public object this[NavFieldInfo field]
        {
            get
            {
                if (field == null)
                {
                    throw new ArgumentNullException("field");
                }

                if (field.Class == NavFieldClass.FlowField || !FieldValues.ContainsKey(field))
                {
                    FieldValues[field] = GetField(TableHandle, Handle, field);
                }

                return FieldValues[field];
            }
            set { FieldValues[field] = value; }
        }

        private Dictionary<NavFieldInfo, object> FieldValues => myFieldValues ?? (myFieldValues = new Dictionary<NavFieldInfo, object>());
        private GetFieldCallback GetField { get; }

        public NavRecord(int hTable, int hRec, RecordKey key, GetFieldCallback getField)
        {
            TableHandle = hTable;
            Handle = hRec;
            // Both key and getField are required, since equality and every uncached read depend on
            // them.
            Key = key ?? throw new ArgumentNullException("key");
            GetField = getField ?? throw new ArgumentNullException("getField");
        }

        /// <summary>
        /// Records with equal keys are equal whatever their handles or cached values are, and
        /// GetHashCode uses the key to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var other = (NavRecord)obj;
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
