using GartaDex;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace Telrirex.Snippets.ViewModels
{
    /// <summary>
    /// View model for breadcrumb item.
    /// </summary>
    class BreadCrumbViewModel : INotifyPropertyChanged
    {
        private BreadCrumbViewModel myParent;
        private ObservableCollection<BreadCrumbViewModel> myChildren;
        private string myName;
        private Visibility myVisibility;
        #region Events
        /// <summary>
        /// Event raised when children of breadcrumb item are needed.
        /// Subscribe to this event to emulate laze loading.
        /// </summary>
        public event EventHandler<EventArgs<List<BreadCrumbViewModel>>> ChildrenRequested;
        /// <summary>
        /// Event raised when breadcrum item is selected
        /// </summary>
        public event EventHandler<EventArgs> Selected;
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets parent of the breadcrumb item
        /// </summary>
        public BreadCrumbViewModel Parent
        {
            get { return myParent; }
            set
            {
                // Reference comparison, so PropertyChanged fires only when a different parent
                // object is assigned.
                if (myParent != value)
                {
                    myParent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }
        /// <summary>
        /// Gets or sets children of the bread crumb item
        /// </summary>
        public ObservableCollection<BreadCrumbViewModel> Children
        {
            get
            {
                if (!ChildrenLoaded)
                {
                    // if children are not loaded yet, request them (load them lazily)
                    List<BreadCrumbViewModel> children = new List<BreadCrumbViewModel>();
                    // Handlers fill the passed list synchronously. With no subscriber the list
                    // stays empty and the item ends up with no children.
                    OnChildrenRequested(new EventArgs<List<BreadCrumbViewModel>>(children));
                    // A collection already assigned through the Children setter is kept, and the
                    // requested children are appended to it. Only a collection created here gets
                    // the CollectionChanged handler.
                    if (myChildren == null)
                    {
                        // just in case some one didn't fill children events at all still create empty collection
                        myChildren = new ObservableCollection<BreadCrumbViewModel>();
                        // subscribe to collection changed event for children
                        myChildren.CollectionChanged += Children_CollectionChanged;
                    }
                    // set the flag
                    ChildrenLoaded = true;
                    // add loaded childlren to breadcrumb children collection
                    children.ForEach(child => myChildren.Add(child));
                }
                // ChildrenLoaded stays true from here on, so ChildrenRequested fires once per
                // instance and later reads return this same collection.
                return myChildren;
            }
            set
            {
                // Assigning a collection does not set ChildrenLoaded, so a later first read still
                // raises ChildrenRequested.
                if (myChildren != value)
                {
                    myChildren = value;
                    OnPropertyChanged("Children");
                }
            }
        }
        /// <summary>
        /// Gets or sets name of the breadcrumb item
        /// </summary>
        public string Name
        {
            get { return myName; }
            set
            {
                // String equality compares by value, so assigning an equal name raises no
                // notification.
                if (myName != value)
                {
                    myName = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Gets visibility of the drop down list
        /// visible if children are available
        /// </summary>
        public Visibility DropDownButtonVisibility
        {
            get
            {
                // Reading this property reads Children, so the first query of the arrow triggers
                // the lazy ChildrenRequested load.
                if (Children.Count > 0) return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
            }
        }
        /// <summary>
        /// Gets or sets visibility of the breadcrumb item
        /// </summary>
        public Visibility Visibility
        {
            get { return myVisibility; }
            set
            {
                if (myVisibility != value)
                {
                    myVisibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }
        /// <summary>
        /// Gets commnd which executes breadcrumb selection event
        /// </summary>
        public ICommand Command
        {
            get
            {
                // Each read returns a new command instance wrapping CommandMethod.
                return new GartaDex.Command(CommandMethod);
            }
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// Flag that indicates if children are loaded at the moment
        /// </summary>
        private bool ChildrenLoaded { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes new instance of the <see cref="BreadCrumbViewModel"/> class
        /// </summary>
        public BreadCrumbViewModel(string name, BreadCrumbViewModel parent)
        {
            ChildrenLoaded = false;
            myName = name;
            // Fields are set directly, so construction raises no PropertyChanged. ChildrenLoaded
            // starts false so children load on first access.
            myParent = parent;
        }
        #endregion
        #region Event Invocators
        /// <summary>
        /// Executes Selected event
        /// </summary>
        protected virtual void OnSelected(EventArgs e)
        {
            if (Selected != null)
            {
                Selected(this, e);
            }
        }
        /// <summary>
        /// Executes on childrne requested event
        /// </summary>
        protected virtual void OnChildrenRequested(EventArgs<List<BreadCrumbViewModel>> e)
        {
            if (ChildrenRequested != null)
            {
                ChildrenRequested(this, e);
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Executes selection event
        /// </summary>
        private void CommandMethod()
        {
            OnSelected(EventArgs.Empty);
        }
        #endregion
        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// Updates arrow visibility when children are added or the last one is removed
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An Add always arrives with OldItems null, so every addition refreshes the drop-down
            // arrow. Every single-item removal does too, not just the last one, and the getter
            // then re-reads Children.Count.
            if ((e.Action == NotifyCollectionChangedAction.Add && (e.OldItems == null || e.OldItems.Count == 0))
                || (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1))
            {
                OnPropertyChanged("DropDownButtonVisibility");
            }
        }
	}
}
