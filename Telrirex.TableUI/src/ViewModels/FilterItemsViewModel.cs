namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows.Input;

    /// <summary>
    /// Manages a collection of filter items.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Obfuscation(Exclude=true)]
    internal class FilterItemsViewModel<T> : ViewModelBase 
        where T : ViewModelBase
    {
        private ICommand myAddCommand;
        private ICommand myRemoveCommand;
        private ObservableCollection<T> myFilterItems = new ObservableCollection<T>();

        /// <summary>
        /// Gets the add command.
        /// </summary>
        /// <value>The add command.</value>
        public ICommand AddCommand
        {
            get
            {
                // The command is created once and cached, so bindings always get the same
                // instance.
                return myAddCommand ?? (myAddCommand = new Command(o =>
                                                                       {
                                                                           AddItem();
                                                                       }));
            }
        }

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        /// <value>The remove command.</value>
        public ICommand RemoveCommand
        {
            get
            {
                // A parameter of another type becomes null and is ignored by RemoveItem.
                return myRemoveCommand ?? (myRemoveCommand = new Command(o => RemoveItem(o as T)));
            }
        }

        private Func<T> CreateItem { get; set; }

        /// <summary>
        /// Gets the filter items.
        /// </summary>
        /// <value>The filter items.</value>
        public ObservableCollection<T> FilterItems
        {
            get { return myFilterItems; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterItemsViewModel&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="createItemCallback">The create item callback.</param>
        public FilterItemsViewModel(Func<T> createItemCallback)
        {
            // The factory is required because AddItem calls it without a check.
            CreateItem = createItemCallback ?? throw new ArgumentNullException(nameof(createItemCallback));
        }

        /// <summary>
        /// Adds a new item to the filter items.
        /// </summary>
        private void AddItem()
        {
            // Each add builds a new item from the factory; the collection does no duplicate check.
            T item = CreateItem();
            FilterItems.Add(item);
        }

        /// <summary>
        /// Removes an item from the filter items.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        private void RemoveItem(T item)
        {
            if (item != null)
            {
                // Remove compares with Equals, so for item types that override Equals it may
                // remove an equal item rather than this exact instance.
                FilterItems.Remove(item);
            }
        }
    }
}
