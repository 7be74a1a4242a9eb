/*
 * Models a key made of ordered, uniquely named fields, each with a value and an address. Add
 * rejects a second field with the same name, because field equality looks only at the name. Two
 * keys are equal when their fields match in both name and value, in the same order. WriteXml
 * writes one Key element per field, in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;


namespace Telrirex.Excel
{
    internal class UserDataKey
    {
        public KeyFieldCollection Fields { get; }

        public UserDataKey()
        {
            Fields = new KeyFieldCollection();
        }

        /// <summary>
        /// Delegates to the collection, so equality depends on field order and values as well as
        /// names.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType()) { return false; }
            UserDataKey key = (UserDataKey)obj;
            return Fields.Equals(key.Fields);
        }

        public override int GetHashCode()
        {
            return Fields.GetHashCode();
        }

        public class KeyFieldCollection : IEnumerable<KeyField>
        {
            private List<KeyField> Fields { get; set; }

            // Construction.
            public KeyFieldCollection() { Fields = new List<KeyField>(); }

            /// <summary>
            /// The duplicate check goes through KeyField.Equals, which compares names with case.
            /// Adding "Id" twice throws even if the values differ, but "Id" and "id" can both be
            /// added.
            /// </summary>
            public void Add(string name, object value, string address)
            {
                KeyField field = new KeyField(name, value, address);
                if (Fields.Contains(field))
                {
                    throw new ArgumentException("Key field name '" + name + "' already exists in the key.");
                }
                Fields.Add(field);
            }

            /// <summary>
            /// Tries to find a key field by name.
            /// </summary>
            /// <param name="name">The key field name.</param>
            /// <param name="keyField">The key field out variable to place the key field in.</param>
            /// <returns>True if key field found.</returns>
            public bool TryFindKeyField(string name, out KeyField keyField)
            {
                keyField = null;
                // A null or empty name returns false without searching; the constructor already
                // forbids such names.
                if (!String.IsNullOrEmpty(name))
                {
                    // Find returns the first field whose name matches with case; Add keeps names
                    // unique, so at most one field can match.
                    KeyField foundField = Fields.Find(field => field.Name.Equals(name));
                    if (foundField != null)
                    {
                        keyField = foundField;
                        return true;
                    }
                }
                return false;
            }

            #region Overrides
            /// <summary>
            /// The comparison is positional, so keys holding the same fields in a different order
            /// are unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType()) { return false; }
                KeyFieldCollection keyFields = (KeyFieldCollection)obj;
                if (Fields.Count != keyFields.Fields.Count) { return false; }

                for (int i = 0; i < Fields.Count; i++)
                {
                    // This check compares names only; the value comparison follows.
                    if (!Fields[i].Equals(keyFields.Fields[i])) { return false; }
                    if ((Fields[i].Value == null && keyFields.Fields[i].Value != null) ||
                        (Fields[i].Value != null && keyFields.Fields[i].Value == null))
                    {
                        return false;
                    }
                    // Values are compared with object.Equals. A boxed int 1 is therefore unequal
                    // to a double 1.0 or to the string "1".
                    if (!Fields[i].Value.Equals(keyFields.Fields[i].Value)) { return false; }
                }
                return true;
            }

            /// <summary>
            /// XOR is independent of order, so reordered keys share a hash code even though Equals
            /// treats them as different.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 0;
                foreach (KeyField field in Fields)
                {
                    if (field != null) { hash ^= field.GetHashCode(); }
                }
                return hash;
            }

            /// <summary>
            /// For fields Id=7 and Type="A", this returns "Key: Id, Type", a newline, then "Value:
            /// 7, A".
            /// </summary>
            public override string ToString()
            {
                List<string> fieldNames = new List<string>();
                List<string> fieldValues = new List<string>();
                foreach (KeyField field in Fields)
                {
                    fieldNames.Add(field.Name);
                    fieldValues.Add(field.Value.ToString());
                }
                return "Key: " + string.Join(", ", fieldNames.ToArray()) + Environment.NewLine +
                    "Value: " + string.Join(", ", fieldValues.ToArray());
            }
            #endregion


            #region IEnumerable Members
            public IEnumerator<KeyField> GetEnumerator()
            {
                return Fields.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        public class KeyField
        {
            public string Name { get; }
            public object Value { get; }
            public string Address { get; private set; }

            #region Construction
            /// <summary>
            /// A null name throws ArgumentNullException and an empty name throws ArgumentException.
            /// A null value or address is stored as string.Empty, so Value is never null.
            /// </summary>
            public KeyField(string name, object value, string address)
            {
                if (name == null) { throw new ArgumentNullException("name"); }
                if (string.IsNullOrEmpty(name)) { throw new ArgumentException("Key field names cannot be empty.", "name"); }
                if (value == null) { value = string.Empty; }
                if (address == null) { address = string.Empty; }
                Name = name;
                Value = value;
                Address = address;
            }
            #endregion


            #region Overrides
            /// <summary>
            /// Only Name takes part; the value and address are ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType()) { return false; }
                KeyField field = (KeyField)obj;
                return Name.Equals(field.Name);
            }

            /// <summary>
            /// The hash mixes in the value, although Equals looks only at the name.
            /// </summary>
            public override int GetHashCode()
            {
                return 0 ^
                    Name.GetHashCode() ^
                    (Value == null ? 0 : Value.GetHashCode());
            }
            #endregion
        }

        /// <summary>
        /// Writes no wrapper element, so the caller must already have an element open. For a field
        /// Id=7 it writes &lt;Key Name="Id"&gt;7&lt;/Key&gt;. Convert.ToString formats numbers with
        /// the current culture, so 1.5 may come out as "1,5".
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            foreach (var field in Fields)
            {
                writer.WriteStartElement("Key");
                writer.WriteAttributeString("Name", field.Name);
                writer.WriteString(Convert.ToString(field.Value));
                writer.WriteEndElement();
            }
        }
    }
}
