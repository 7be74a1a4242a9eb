/*
 * Describes a key as an ordered list of fields plus a list of sum index fields, serialized as a
 * data contract. The constructor builds both collections and caches the field numbers. Equality
 * and hashing use the two collections only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Data.Nav
{
    [DataContract]
    [Obfuscation(Exclude = true)] // do not obfuscate as this class is serialzed as part of the data transfer
    internal class NavKey : IExtensibleDataObject
    {
        [DataMember]
        public NavKeyFieldCollection Fields { get; private set; }

        [DataMember]
        public NavKeyFieldCollection SumIndexFields { get; private set; }

        [DataMember]
        public int[] FieldNumbers { get; private set; }

        #region IExtensibleDataObject Members

        /// <summary>
        /// Holds data members this contract does not know, so they survive a round trip through
        /// deserialization and serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        /// <summary>
        /// fields must be non-null and contain at least one element. sumIndexFields is passed to
        /// its collection as given.
        /// </summary>
        public NavKey(IEnumerable<NavFieldInfo> fields, IEnumerable<NavFieldInfo> sumIndexFields)
        {
            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields));
            }

            if (!fields.Any())
            {
                throw new ArgumentException("A key must contain at least one field.", nameof(fields));
            }
            
            Fields = new NavKeyFieldCollection(fields);
            // This must run after Fields is assigned because it reads from it. For example, fields
            // numbered 1 and 3 give [1, 3].
            FieldNumbers = GetFieldNumbers();
            SumIndexFields = new NavKeyFieldCollection(sumIndexFields);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NavKey key = (NavKey)obj;
            // FieldNumbers is not compared, since it is derived from Fields.
            return Fields.Equals(key.Fields) && SumIndexFields.Equals(key.SumIndexFields);
        }

        public override int GetHashCode()
        {
            // The result XORs the two collection hashes; the leading 0 leaves the value unchanged.
            return 0 ^ Fields.GetHashCode() ^ SumIndexFields.GetHashCode();
        }

        private int[] GetFieldNumbers()
        {
            int[] result = new int[Fields.Count];
            for (int i = 0; i < Fields.Count; i++)
            {
                result[i] = Fields[i].Number;
            }
            return result;
        }
    }
}
