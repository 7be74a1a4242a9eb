/*
 * Maps table names to one string each, compared by value so that two mappings with the same pairs
 * are equal in any order.
 */
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
    class NavigatorFieldMappings
    {
        private Dictionary<string, string> FieldMappings { get; set; }
        public string this[string table]
        {
            // Reading a missing table throws KeyNotFoundException, and assignment adds or
            // overwrites.
            get { return FieldMappings[table]; }
            set { FieldMappings[table] = value; }
        }

        /// <summary>
        /// The order in which tables are enumerated is not specified by the dictionary.
        /// </summary>
        public IEnumerable<string> Tables => FieldMappings.Keys;

        public int Count => FieldMappings.Count;

        public NavigatorFieldMappings()
        {
            FieldMappings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Two mappings are equal when their counts match and every table exists in the other with
        /// an ordinally equal string. A value that differs only by case makes them unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NavigatorFieldMappings mappings = (NavigatorFieldMappings)obj;
            if (Count != mappings.Count)
            {
                return false;
            }

            foreach (string table in FieldMappings.Keys)
            {
                string field;
                if (!mappings.FieldMappings.TryGetValue(table, out field))
                {
                    return false;
                }
                if (!FieldMappings[table].Equals(field))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Like Equals, the hash ignores order, because it XORs the hashes of each table and
            // its value.
            var result = 0;
            foreach (string s in FieldMappings.Keys)
            {
                if (s == null)
                {
                    continue;
                }

                result ^= s.GetHashCode();
                result ^= FieldMappings[s].GetHashCode();
            }
            return result;
        }
    }
}
