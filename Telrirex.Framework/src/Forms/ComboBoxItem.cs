/*
 * Wraps a value for a combo box so the list shows text produced by a caller-supplied delegate,
 * while the value itself stays reachable through Item.
 */
using System;

namespace Telrirex.Framework.Forms
{
    public class ComboBoxItem<T>
    {
        public T Item { get; private set; }
        private GetDisplayNameDelegate GetDisplayName { get; set; }

        public ComboBoxItem(T item, GetDisplayNameDelegate getDisplayName)
        {
            Item = item;
            GetDisplayName = getDisplayName;
        }

        public override string ToString()
        {
            return GetDisplayName(Item);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // A plain string counts as equal when it matches the display text exactly, by ordinal
            // comparison; another wrapper of the same exact type counts as equal when the wrapped
            // values are equal.
            if (obj is string)
            {
                var str = (string)obj;
                return GetDisplayName(Item).Equals(str);
            }
            if (obj.GetType() == typeof(ComboBoxItem<T>))
            {
                var item = (ComboBoxItem<T>)obj;
                return Item.Equals(item.Item);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Item.GetHashCode();
        }

        public delegate string GetDisplayNameDelegate(T item);
    }
}
