/*
 * Event args used to collect items from event handlers. Items is created on first read, so
 * handlers can add to it directly and callers never see null. The args can also carry loaded and
 * total counts, and they carry their own progress event for loading.
 */
using System;
using System.Collections.Generic;

namespace Telrirex.Data
{
    internal class ItemsRequestedEventArgs<T> : EventArgs where T : class, new()
    {        
        private T myItems;
        public T Items
        {
            // With no handler, or one that adds nothing, Items is an empty new T().
            get { return this.myItems ?? (this.myItems = new T()); }
        }

        public Int32 LoadedItems { get; }
        public Int32 TotalItems { get; }

        public ItemsRequestedEventArgs()
        {
        }

        public ItemsRequestedEventArgs(Int32 loadedItems, Int32 totalItems)
        {
            this.LoadedItems = loadedItems;
            this.TotalItems = totalItems;
        }

        /// <summary>
        /// Lets a handler filling Items report loading progress back to whoever subscribed on these
        /// args.
        /// </summary>
        public event EventHandler<ItemsRequestedEventArgs<List<SchemaObjectInfo>>> ItemsLoadingProgressRequested;

        public void OnItemsLoadingProgressRequested(ItemsRequestedEventArgs<List<SchemaObjectInfo>> e)
        {
            this.ItemsLoadingProgressRequested?.Invoke(this, e);
        }
    }
}
