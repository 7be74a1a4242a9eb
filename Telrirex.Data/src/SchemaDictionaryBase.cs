/*
 * Indexes a set of schema objects by name and by caption, and keeps both a name-sorted view and
 * the order in which objects were added. AddEntry is the single place objects enter. An object is
 * accepted only when its name is not already in the name index, and only then does it go into the
 * sorted dictionary, the caption index and the insertion-order list. Lookups by id try the name
 * first and then the caption. Enumeration is sorted unless asked otherwise, and all four
 * collections are data members, so the indexes are serialized with the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Data
{
    [DataContract]
    internal abstract class SchemaDictionaryBase<T> : IExtensibleDataObject, IEnumerable<T> where T : SchemaObjectInfo
    {
        #region Methods

        protected SchemaDictionaryBase(IEnumerable<T> schemaObjects)
            : this(schemaObjects, null)
        { }

        /// <summary>
        /// The same comparer is given to the name index and the caption index. The sorted
        /// dictionary ignores it and orders by the objects' own comparison.
        /// </summary>
        protected SchemaDictionaryBase(IEnumerable<T> schemaObjects, IEqualityComparer comparer)
        {
            myObjectNameDictionary = new LargeDictionary<string, T>(comparer);
            myObjectCaptionDictionary = new LargeDictionary<string, T>(comparer);
            // With no comparer given, this falls back to the default comparer for T, which for
            // schema objects orders by Name with a case-sensitive current-culture comparison.
            mySortedDictionary = new SortedDictionary<T, T>();
            myUnsortedCollection = new List<T>();

            if (schemaObjects != null)
            {
                // A null sequence gives an empty dictionary. An object whose name is already
                // indexed is dropped by AddEntry.
                foreach (T schemaObject in schemaObjects)
                    this.AddEntry(schemaObject);
            }
        }

        public virtual bool Contains(string objectId)
        {
            // A null or empty id is never found; otherwise a match on either caption or name
            // counts.
            return !string.IsNullOrEmpty(objectId) && (ObjectCaptionDictionary.ContainsKey(objectId) || ObjectNameDictionary.ContainsKey(objectId));
        }

        public virtual bool Contains(T schemaObject)
        {
            return ObjectNameDictionary.ContainsValue(schemaObject);
        }

        public virtual bool TryGetSchemaObject(string objectId, out T schemaObject)
        {
            schemaObject = default(T);
            // The name is tried before the caption, so if one object's name equals another's
            // caption, the object with that name is returned.
            return !string.IsNullOrEmpty(objectId) && (ObjectNameDictionary.TryGetValue(objectId, out schemaObject) || ObjectCaptionDictionary.TryGetValue(objectId, out schemaObject));
        }

        public virtual T[] ToArray()
        {
            // Resolves to the LINQ extension, which enumerates through GetEnumerator(), so the
            // array comes out in sorted order.
            return this.ToArray<T>();
        }

        #region IEnumerable<T> Members

        public virtual IEnumerator<T> GetEnumerator()
        {
            return this.GetEnumerator(true);
        }

        public virtual IEnumerator<T> GetEnumerator(bool sort)
        {
            // Passing false yields objects in the order AddEntry accepted them.
            IEnumerable<T> objects = sort ? SortedDictionary.Values : UnsortedCollection.AsEnumerable();
            return objects.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        protected virtual void AddEntry(T schemaObject)
        {
            // The sorted, caption and insertion-order updates are made inside the delegate
            // supplied for the name entry, which returns the object to store under that name.
            ObjectNameDictionary.TryAdd(schemaObject.Name,  delegate()
            {
                // The sorted dictionary compares names case-sensitively, while the name index may
                // use another comparer, so this check stops Add from throwing on a key that is
                // already present.
                if (!SortedDictionary.ContainsKey(schemaObject))
                    SortedDictionary.Add(schemaObject, schemaObject);

                // If the caption is already taken, its first owner keeps it, but the object is
                // still reachable by name.
                ObjectCaptionDictionary.TryAdd(schemaObject.Caption, delegate() { return schemaObject; }, null);
                UnsortedCollection.Add(schemaObject);
                
                return schemaObject;
            }, null);
        }

        #endregion

        #region Properties

        [DataMember]
        private readonly LargeDictionary<string, T> myObjectNameDictionary;
        private LargeDictionary<string, T> ObjectNameDictionary { get { return myObjectNameDictionary; } }

        [DataMember]
        private readonly LargeDictionary<string, T> myObjectCaptionDictionary;
        private LargeDictionary<string, T> ObjectCaptionDictionary { get { return myObjectCaptionDictionary; } }

        [DataMember]
        private readonly SortedDictionary<T, T> mySortedDictionary;
        protected SortedDictionary<T, T> SortedDictionary { get { return mySortedDictionary; } }

        [DataMember]
        private readonly List<T> myUnsortedCollection;
        private List<T> UnsortedCollection { get { return myUnsortedCollection; } }

        /// <summary>
        /// Counts accepted objects only, because every accepted object has exactly one name entry.
        /// </summary>
        public virtual int Count => ObjectNameDictionary.Count;

        public virtual T this[string objectId]
        {
            get
            {
                T schemaObject;
                // A null, empty or unknown id throws ArgumentOutOfRangeException instead of
                // returning null.
                if (!TryGetSchemaObject(objectId, out schemaObject))
                    throw new ArgumentOutOfRangeException(nameof(objectId));

                return schemaObject;
            }
        }

        /// <summary>
        /// Keeps unknown data members found during data-contract deserialization so they can be
        /// written back out.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
