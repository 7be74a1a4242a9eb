using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;


namespace GartaDex
{
    /// <summary>
    /// An observable collection that provides event notifications when
    /// collection items change.  The normal observable collection only
    /// provides notifications when items are added or removed.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ObservantCollection<T> : ObservableCollection<T>
    {
        #region Event Handling

        public event EventHandler<ItemPropertyChangedEventArgs<T>> ItemPropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an empty collection.
        /// </summary>
        public ObservantCollection() { }

        /// <summary>
        /// Initializes the collection with items.
        /// </summary>
        /// <param name="items"></param>
        public ObservantCollection(IEnumerable<T> items)
            : base(items)
        {
            // The base constructor copies items without raising CollectionChanged, so handlers
            // must be attached here; the sequence is enumerated twice.
            foreach (T item in items)
                AddPropertyChangedEventHandler(item);
        }

        #endregion

        #region Event Handler Methods

        private void AddPropertyChangedEventHandler(object item)
        {
            if (item is INotifyPropertyChanged propertyChangedItem)
                propertyChangedItem.PropertyChanged += Item_PropertyChanged;
        }

        private void RemovePropertyChangedEventHandler(object item)
        {
            if (item is INotifyPropertyChanged propertyChangedItem)
                propertyChangedItem.PropertyChanged -= Item_PropertyChanged;
        }

        #endregion


        /// <summary>
        /// Overridden event bubbling method so we can add and remove
        /// event listeners for when items are added and removed.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Replace carries both new and old items, so it attaches to the new ones here and
            // detaches from the old ones below.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                    foreach (object item in e.NewItems)
                        AddPropertyChangedEventHandler(item);
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                if (e.OldItems != null)
                    foreach (object item in e.OldItems)
                        RemovePropertyChangedEventHandler(item);

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Reset events carry no OldItems, so handlers are detached here before the base clears the
        /// list; otherwise cleared items would still raise events.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in Items)
            {
                object check = item;
                RemovePropertyChangedEventHandler(check);
            }

            base.ClearItems();
        }


        /// <summary>
        /// Method to bubble the event from the item to the event
        /// listeners of this collection.
        /// </summary>
        protected virtual void OnItemPropertyChanged(ItemPropertyChangedEventArgs<T> e)
        {
            ItemPropertyChanged?.Invoke(this, e);
        }


        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Senders that are not a T are ignored, so the event always carries a typed item.
            if (sender is T item)
                OnItemPropertyChanged(new ItemPropertyChangedEventArgs<T>(item, e.PropertyName));
        }
    }


    internal class ItemPropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        /// <summary>
        /// The item attached to this event.
        /// </summary>
        public T Item { get; private set; }

        /// <summary>
        /// Creates a new instance of the Event Arguments.
        /// </summary>
        /// <param name="item">The item attached to this event.</param>
        /// <param name="propertyName">The name of the property that was changed.</param>
        public ItemPropertyChangedEventArgs(T item, string propertyName) : base(propertyName)
        {
            Item = item;
        }
    }
}
