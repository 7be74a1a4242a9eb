using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace GartaDex
{
    /// <summary>
    /// Names of fields, in order. Adding, removing and clearing raise Changed; the XML form is
    /// one "field" element per name, in the namespace of the enclosing element.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldCollection : StringCollection
    {
        private const string XmlFieldElement = "field";

        public FieldCollection()
        {
        }

        public FieldCollection(IEnumerable<string> fields) : base(fields)
        {
        }

        [field: NonSerialized]
        public event EventHandler<FieldsChangedEventArgs> Changed;

        public override void Add(string item)
        {
            // Null names are skipped by the base, so no event is raised for them.
            if (item == null)
            {
                return;
            }

            base.Add(item);
            OnChanged(new FieldsChangedEventArgs(item, CollectionChangedActions.Add));
        }

        public override bool Remove(string item)
        {
            var removed = base.Remove(item);
            if (removed)
            {
                OnChanged(new FieldsChangedEventArgs(item, CollectionChangedActions.Remove));
            }

            return removed;
        }

        public override void Clear()
        {
            base.Clear();
            OnChanged(new FieldsChangedEventArgs(null, CollectionChangedActions.Clear));
        }

        public new FieldCollection Clone()
        {
            return new FieldCollection(this);
        }

        /// <summary>
        /// Replaces the contents with the "field" children of the element; a null element leaves
        /// the collection empty.
        /// </summary>
        public void LoadXml(XElement element)
        {
            Clear();
            if (element == null)
            {
                return;
            }

            foreach (var fieldElement in element.Elements(element.Name.Namespace + XmlFieldElement))
            {
                Add(fieldElement.Value);
            }
        }

        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            return new XElement(XName.Get(name, namespaceName),
                this.Select(field => new XElement(XName.Get(XmlFieldElement, namespaceName), field)));
        }

        protected virtual void OnChanged(FieldsChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}
