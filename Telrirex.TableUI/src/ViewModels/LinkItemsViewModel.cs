namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.Reflection;
    using Shared;
    using Shared.Resources;

    /// <summary>
    /// Manages a collection of link items.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Obfuscation(Exclude=true)]
    internal class LinkItemsViewModel<T> : FilterItemsViewModel<T> 
        where T : ViewModelBase
    {
        private bool myIsInclusive;

        /// <summary>
        /// Gets or sets a value indicating whether [is inclusive].
        /// </summary>
        /// <value><c>true</c> if [is inclusive]; otherwise, <c>false</c>.</value>
        public bool IsInclusive
        {
            get 
            {
                return myIsInclusive;
            }
            set
            {
                SetInclusiveLink(LinkTable, value);
            }
        }

        /// <summary>
        /// Gets the parent table.
        /// </summary>
        public ReportTableViewModel ParentTable { get; private set; }

        /// <summary>
        /// Gets the link table.
        /// </summary>
        public ReportLinkTableViewModel LinkTable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is an Express product.
        /// </summary>
        /// <value><c>true</c> if this instance is express; otherwise, <c>false</c>.</value>
        public bool IsExpress
        {
            get
            {
                return ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;
            }
        }

        /// <summary>
        /// Gets the expression link option not available message.
        /// </summary>
        /// <value>The link option not available message.</value>
        public string LinkOptionNotAvailableMessage { get; } = String.Format(StringResources.TableBuilderLinkOptionNotAvailableExpressTooltipV2,
                                                                                                         "Telrirex Reports");

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkItemsViewModel&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="createItemCallback">The create item callback.</param>
        /// <param name="parentTable"></param>
        /// <param name="linkTable"></param>
        public LinkItemsViewModel(Func<T> createItemCallback, ReportTableViewModel parentTable, 
            ReportLinkTableViewModel linkTable)
            : base(createItemCallback)
        {
            // This runs before LinkTable is assigned, so at construction only the local flag is
            // set and nothing is passed on.
            IsInclusive = true;
            ParentTable = parentTable;
            LinkTable = linkTable;
        }

        private void SetInclusiveLink(ReportLinkTableViewModel linkTable, bool isInclusive)
        {
            myIsInclusive = isInclusive;
            // The flag is passed to the nested link table only when it exists and already holds
            // link items.
            if (linkTable != null && linkTable.LinkTable != null && linkTable.LinkTable.Links.FilterItems.Count > 0)
            {
                linkTable.LinkTable.Links.IsInclusive = isInclusive;
            }
            this.NotifyPropertyChanged(this, () => IsInclusive);
        }
    }
}
