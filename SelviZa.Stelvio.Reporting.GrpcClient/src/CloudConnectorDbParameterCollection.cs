/*
 * Keeps command parameters in a list in insertion order. Every way of adding or replacing an item
 * goes through Cast, so the list holds only non-null CloudConnectorDbParameter items. All lookups
 * by name go through IndexOf(string).
 */
using SelviZa.Stelvio.Reporting.Common.Ado;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    /// <summary>
    /// Parameters of a <see cref="CloudConnectorDbCommand" />; only <see cref="CloudConnectorDbParameter" /> is accepted.
    /// Names compare without regard to case.
    /// </summary>
    public sealed class CloudConnectorDbParameterCollection : DbParameterCollection
    {
        private readonly List<CloudConnectorDbParameter> _items = new List<CloudConnectorDbParameter>();

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public override int Add(object value)
        {
            _items.Add(Cast(value));
            // The new item is last, so its index is Count - 1; the third parameter added returns
            // 2.
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                // Items are added one at a time; if one fails Cast, the items before it stay in
                // the collection.
                Add(value);
            }
        }

        public override void Clear() => _items.Clear();
        /// <summary>
        /// A value of another type becomes null, which the list never holds, so the result is
        /// false; IndexOf and Remove likewise give -1 or do nothing.
        /// </summary>
        public override bool Contains(object value) => _items.Contains(value as CloudConnectorDbParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as CloudConnectorDbParameter);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, Cast(value));
        public override void Remove(object value) => _items.Remove(value as CloudConnectorDbParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);

        public override void RemoveAt(string parameterName)
        {
            var index = IndexOf(parameterName);
            // An unknown name is ignored rather than throwing.
            if (index >= 0)
            {
                _items.RemoveAt(index);
            }
        }

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName)
        {
            var index = IndexOf(parameterName);
            // Unlike removal, looking up a missing name throws.
            return index >= 0 ? _items[index] : throw new IndexOutOfRangeException($"Parameter '{parameterName}' not found.");
        }

        protected override void SetParameter(int index, DbParameter value) => _items[index] = Cast(value);

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            var index = IndexOf(parameterName);
            if (index >= 0)
            {
                _items[index] = Cast(value);
            }
            else
            {
                // A name with no match appends the value instead of failing.
                Add(value);
            }
        }

        private static CloudConnectorDbParameter Cast(object value)
        {
            return value as CloudConnectorDbParameter ?? throw new ArgumentException($"Only {nameof(CloudConnectorDbParameter)} is supported.", nameof(value));
        }
    }
}
