/*
 * Maps business object names to their field mappings, with value equality and a hash that both
 * ignore entry order.
 */
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
    internal class NavigatorBusinessObjects
    {
        private Dictionary<string, NavigatorFieldMappings> BusinessObjects { get; set; }
        public NavigatorFieldMappings this[string businessObject]
        {
            // Reading a missing name throws KeyNotFoundException, while setting a name adds or
            // replaces it. TryGetFieldMappings avoids the throw, and names are compared
            // case-sensitively.
            get { return BusinessObjects[businessObject]; }
            set { BusinessObjects[businessObject] = value; }
        }

        public bool TryGetFieldMappings(string businessObject, out NavigatorFieldMappings fieldMappings)
        {
            return BusinessObjects.TryGetValue(businessObject, out fieldMappings);
        }

        public int Count => BusinessObjects.Count;

        public NavigatorBusinessObjects()
        {
            BusinessObjects = new Dictionary<string, NavigatorFieldMappings>();
        }

        /// <summary>
        /// Two instances are equal when their counts match and every name here exists in the other
        /// with equal mappings. With equal counts, this covers every name in both.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NavigatorBusinessObjects other = (NavigatorBusinessObjects)obj;
            if (Count != other.Count)
            {
                return false;
            }

            foreach (string businessObject in BusinessObjects.Keys)
            {
                NavigatorFieldMappings fieldMappings;
                if (!other.BusinessObjects.TryGetValue(businessObject, out fieldMappings))
                {
                    return false;
                }
                if (!BusinessObjects[businessObject].Equals(fieldMappings))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // XORs each name's hash with the hash of its mappings. XOR ignores order, so instances
            // that are equal get the same hash whatever their insertion order.
            var result = 0;
            foreach (string s in BusinessObjects.Keys)
            {
                if (s == null)
                {
                    continue;
                }

                result ^= s.GetHashCode();
                result ^= BusinessObjects[s].GetHashCode();
            }
            return result;
        }
    }
}
