/*
 * Keeps a table's relations in a list and forwards related-field requests from each relation
 * through its own LoadTableRelatedField event. Add skips a relation equal to one already held and
 * subscribes to the one it adds. AddRange and LoadXml append directly without either step.
 * Relations added those two ways pass on nothing until HandleRelatedFieldLoad subscribes every
 * relation and has each one subscribe to its field relations. Equality and hashing ignore list
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using XmlUtility = GartaDex.XmlUtility;

namespace Telrirex.Data.Shared.Nav
{
    #region NavTableRelationCollection Class

    [DataContractAttribute]
    [KnownType(typeof(NavTableRelation))]
    [Obfuscation(Exclude = true)]
    internal class NavTableRelationCollection : IEnumerable<NavTableRelation>, IExtensibleDataObject
    {
        #region NavTableRelationComparer Class

        internal class NavTableRelationComparer : IComparer<NavTableRelation>
        {
            #region IComparer<NavTableRelation> Members

            /// <summary>
            /// String.CompareTo is culture-sensitive, so the order follows the current culture's
            /// comparison rules.
            /// </summary>
            public int Compare(NavTableRelation x, NavTableRelation y)
            {
                return x.Name.CompareTo(y.Name);
            }

            #endregion
        }

        #endregion

        #region Methods

        /// <summary>
        /// A relation is skipped only if it has the same Name and is fully equal. Two "Customer"
        /// relations with different field relations are both kept.
        /// </summary>
        public void Add(NavTableRelation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            foreach (var item in TableRelations)
            {
                if (item.Name == relation.Name && item.Equals(relation))
                {
                    return;
                }
            }

            relation.LoadRelatedField += RelatedTable_LoadRelatedField;
            TableRelations.Add(relation);
        }

        /// <summary>
        /// Items are appended as given, with no duplicate check, no null check and no event
        /// subscription.
        /// </summary>
        public void AddRange(IEnumerable<NavTableRelation> items)
        {
            TableRelations.AddRange(items);
        }

        /// <summary>
        /// This subscribes every relation held, however it was added. A relation that came through
        /// Add then has two subscriptions and raises LoadTableRelatedField twice per request.
        /// </summary>
        public void HandleRelatedFieldLoad()
        {
            foreach (var relation in this)
            {
                relation.LoadRelatedField += RelatedTable_LoadRelatedField;
                relation.HandleRelatedFieldLoad();
            }
        }

        /// <summary>
        /// Orders relations by Name, then sorts the field relations inside each one.
        /// </summary>
        public void Sort()
        {
            TableRelations.Sort(new NavTableRelationComparer());

            foreach (var item in this)
            {
                item.FieldRelations.Sort();
            }
        }

        /// <summary>
        /// A child that is not a "tableRelation" element gives null, and that null is not added to
        /// the list.
        /// </summary>
        public void LoadXml(XmlElement element, string fieldName = "")
        {
            if (element == null || element.Name != XmlStartElement)
            {
                return;
            }

            // Non-element children such as comments are skipped. Every relation receives the same
            // fieldName.
            foreach (var item in element.ChildNodes)
            {
                var relationElement = item as XmlElement;
                if (relationElement == null)
                    continue;

                var info = NavTableRelation.LoadXml(relationElement, fieldName);
                if (info != null)
                    TableRelations.Add(info);
            }
        }

        /// <summary>
        /// An empty collection writes no "tableRelations" element. NavTableDetails.LoadXml then
        /// leaves its collection empty, so an empty collection stays empty across a write and read.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null || Count <= 0)
            {
                return;
            }

            writer.WriteStartElement(XmlStartElement);

            foreach (var item in TableRelations)
            {
                item.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Helper Methods

        protected virtual void OnLoadTableRelatedField(LoadTableRelatedFieldEventArgs e)
        {
            LoadTableRelatedField?.Invoke(this, e);
        }

        /// <summary>
        /// The relation's args pass on unchanged, so the RelatedField a subscriber sets here
        /// reaches the field relation that asked.
        /// </summary>
        private void RelatedTable_LoadRelatedField(object sender, LoadTableRelatedFieldEventArgs e)
        {
            OnLoadTableRelatedField(e);
        }

        #endregion

        #region Events

        public event EventHandler<LoadTableRelatedFieldEventArgs> LoadTableRelatedField;

        #endregion

        #region Class Data Members and Properties

        public const string XmlStartElement = "tableRelations";

        public int Count
        {
            get { return TableRelations.Count; }
        }

        [DataMemberAttribute]
        private List<NavTableRelation> TableRelations { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        #region Initialization

        public NavTableRelationCollection() : this(null)
        {
        }

        /// <summary>
        /// Stores a new NavTableRelation for each non-null item rather than the item itself. It
        /// goes through Add, so equal items in the input collapse into one.
        /// </summary>
        public NavTableRelationCollection(IEnumerable<NavTableRelation> tableRelations)
        {
            TableRelations = new List<NavTableRelation>();

            if (tableRelations != null)
            {
                foreach (var item in tableRelations)
                {
                    if (item == null)
                        continue;

                    if (item.FieldRelations.Count > 0)
                    {
                        Add(new NavTableRelation(item.Name, item.FieldRelations));
                    }
                    else
                    {
                        Add(new NavTableRelation(item.Name));
                    }
                }
            }
        }

        #endregion

        #region IEnumerable<NavTableRelation> Members

        public IEnumerator<NavTableRelation> GetEnumerator()
        {
            return TableRelations.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region object overrides

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NavTableRelationCollection)obj;

            // The comparison ignores order: the counts must match and every relation here must be
            // found in the other by Equals. For example, [A, B] equals [B, A].
            return Count == other.Count && this.All(relation => other.TableRelations.Contains(relation));
        }

        /// <summary>
        /// XOR ignores order, which matches the order-independent Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;

            foreach (var item in TableRelations)
            {
                hashCode = hashCode ^ item.GetHashCode();
            }

            return hashCode;
        }

        #endregion
    }

    #endregion
}
