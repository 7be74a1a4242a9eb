using System;
using System.Reflection;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>
    /// View model for a staged entry.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class StagedEntryViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the ID of the related budget form assignment.
        /// </summary>
        /// <value>The unique ID of a budget form assignment.</value>
        public long AssignmentId { get; set; }

        /// <summary>
        /// Holds the ID of the GL account dimension value, copied from GLAccountDimensionValueId.
        /// </summary>
        public long GLAccountId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the budget period which the staged entry is assigned to.
        /// </summary>
        /// <value>The unique ID of a budget period.</value>
        public long PeriodId { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the filter dimension values which the budget amount is filtered to.
        /// </summary>
        /// <value>The IDs of filter dimension values.</value>
        public long[] FilterIds { get; set; }

        /// <summary>
        /// Gets or sets the amount to be entered into a GP budget.
        /// </summary>
        /// <value>The amount to be budgeted.</value>
        public decimal? Amount { get; set; }

        /// <summary>
        /// Gets or sets a cell formula to be entered into a budgeting application such as MS Excel.
        /// </summary>
        /// <value>A Microsoft-compatible cell formula.</value>
        public string CellFormula { get; set; }

        /// <summary>
        /// Gets or sets whether the staged entry has been submitted.
        /// </summary>
        public bool Submitted { get; set; }
        #endregion Properties
        #region Constructors

        /// <summary>
        /// Parameterless constructor for model binding of posted entries; ToModel is then used to
        /// convert back.
        /// </summary>
        public StagedEntryViewModel()
        {
        }

        /// <summary>
        /// Creates a new instance of a <see cref="StagedEntryViewModel" />.
        /// </summary>
        /// <param name="stagedEntryModel">A <see cref="StagedEntry" /> that the view model is based on.</param>
        public StagedEntryViewModel(dynamic stagedEntryModel)
        {
            // The parameter is dynamic, so null is rejected first, then any type other than
            // StagedEntry.
            if (stagedEntryModel == null)
                throw new ArgumentNullException(nameof(stagedEntryModel));

            if (!(stagedEntryModel is StagedEntry))
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(StagedEntry), stagedEntryModel.GetType()));

            var typedModel = stagedEntryModel as StagedEntry;
            AssignmentId = typedModel.AssignmentId;
            GLAccountId = typedModel.GLAccountDimensionValueId;
            PeriodId = typedModel.PeriodId;
            // The array reference is shared with the source model, so changes to either are seen
            // by both.
            FilterIds = typedModel.FilterDimensionValueIds;
            Amount = typedModel.Amount;
            Submitted = typedModel.Submitted;
            CellFormula = typedModel.CellFormula;
        }

        #endregion Constructors
        #region Methods

        /// <summary>
        /// Builds a StagedEntry from this view model; the constructor takes PeriodId before
        /// GLAccountId, unlike the property order here.
        /// </summary>
        internal StagedEntry ToModel()
        {
            return new StagedEntry(AssignmentId, PeriodId, GLAccountId, Amount, Submitted, FilterIds, CellFormula);
        }

        #endregion Methods
    }
}
