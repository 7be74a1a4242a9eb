/*
 * Holds table descriptions keyed by table name and reads or writes them as a "tables" element with
 * one child per table. Add replaces a table with the same name. LoadXml calls Dictionary.Add
 * instead, so it throws on a name that is already present. Enumeration and Write both follow the
 * dictionary's own order, which is not sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using IEnumerableExtensions = GartaDex.IEnumerableExtensions;

namespace Telrirex.Data.Shared.Nav
{
    #region NavTableDetailsDictionary Class

    internal class NavTableDetailsDictionary : IEnumerable<NavTableDetails>
    {
        #region Properties

        private const string XmlStartElement = "tables";

        private Dictionary<string, NavTableDetails> Tables { get; set; }

        #endregion

        #region Initialization

        public NavTableDetailsDictionary() : this(null)
        {
        }

        public NavTableDetailsDictionary(IEnumerable<NavTableDetails> tables)
        {
            Tables = new Dictionary<string, NavTableDetails>();

            if (tables != null)
            {
                IEnumerableExtensions.ForEach(tables, Add);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The last one wins: a second table with an existing name replaces the first without
        /// error.
        /// </summary>
        public void Add(NavTableDetails table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            Tables[table.Name] = table;
        }

        /// <summary>
        /// A null name makes the lookup throw ArgumentNullException. A name that is not found
        /// returns false and sets table to null.
        /// </summary>
        public bool TryFindTable(string name, out NavTableDetails table)
        {
            return Tables.TryGetValue(name, out table);
        }

        public void LoadXml(XmlElement element)
        {
            if (element == null || element.Name != XmlStartElement)
            {
                return;
            }

            // Every child node is cast to XmlElement, so a comment or other non-element child
            // throws InvalidCastException. An element with a different name returns null from
            // NavTableDetails.LoadXml and is skipped.
            foreach (var item in element.ChildNodes)
            {
                var tableElement = (XmlElement)(XmlNode)item;
                var info = NavTableDetails.LoadXml(tableElement);
                if (info != null)
                {
                    Tables.Add(info.Name, info);
                }
            }
        }

        /// <summary>
        /// An empty dictionary writes nothing, not even an empty "tables" element.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            if (writer == null || Tables.Count <= 0)
            {
                return;
            }
            writer.WriteStartElement(XmlStartElement);
            foreach (var info in this)
            {
                info.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<NavTableDetails> GetEnumerator()
        {
            return Tables.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region object overrides

        /// <summary>
        /// Two dictionaries are equal when they hold the same names and each name maps to an equal
        /// table. The order in which tables were added does not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var dictionary = (NavTableDetailsDictionary)obj;

            if (Tables.Count != dictionary.Tables.Count)
            {
                return false;
            }

            foreach (var item in Tables)
            {
                NavTableDetails info;
                if (dictionary.Tables.TryGetValue(item.Key, out info))
                {
                    if (item.Value.Equals(info) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XOR over the entries gives the same hash in whatever order the dictionary enumerates
        /// them.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;

            foreach (var item in Tables)
            {
                hashCode = hashCode ^ item.GetHashCode();
            }

            return hashCode;
        }

        #endregion
    }

    #endregion
}
