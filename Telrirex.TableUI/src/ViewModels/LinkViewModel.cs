namespace Telrirex.TableUI.ViewModels
{
    using System.Reflection;
    using System.Collections.Generic;
    
    /// <summary>
    /// Encapsulates link fields.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class LinkViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the primary field lookup.
        /// </summary>
        public FieldLookupViewModel PrimaryFieldLookup { get; private set; }

        /// <summary>
        /// Gets the link field lookup.
        /// </summary>
        public FieldLookupViewModel LinkFieldLookup { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkViewModel"/> class.
        /// </summary>
        /// <param name="primaryFields">The primary fields.</param>
        /// <param name="linkFields">The link fields.</param>
        public LinkViewModel(IEnumerable<ReportFieldViewModel> primaryFields, IEnumerable<ReportFieldViewModel> linkFields)
        {
            // Each side has its own lookup, so the two selections are independent and each
            // defaults to its first field.
            PrimaryFieldLookup = new FieldLookupViewModel(primaryFields);
            LinkFieldLookup = new FieldLookupViewModel(linkFields);
        }

        /// <summary>
        /// Reloads the fields.
        /// </summary>
        /// <param name="primaryFields">The primary fields.</param>
        /// <param name="linkFields">The link fields.</param>
        public void ReloadFields(IEnumerable<ReportFieldViewModel> primaryFields, IEnumerable<ReportFieldViewModel> linkFields)
        {
            // Current selections are kept even if they are missing from the reloaded fields.
            PrimaryFieldLookup.UpdateAvailableFields(primaryFields);
            LinkFieldLookup.UpdateAvailableFields(linkFields);
            this.NotifyPropertyChanged(this, () => PrimaryFieldLookup);
            this.NotifyPropertyChanged(this, () => LinkFieldLookup);
        }
    }
}
