using System;
using System.Collections.Generic;
using System.Reflection;
using PririNor.Web.Areas.DataSources.Models;
using PririNor.Web.Helpers;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>
    /// View model for a budget.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BudgetViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the ID of the budget.
        /// </summary>
        /// <value>The unique ID of a budget.</value>
        public long Id { get; set; }

        /// <summary>
        /// ID of the budget's owner, set only by the model constructor; CurrentUserIsOwner compares
        /// the signed-in user against this value.
        /// </summary>
        public long OwnerId { get; }

        /// <summary>
        /// Gets or sets the name of the budget.
        /// </summary>
        /// <value>The name of a budget.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the budget.
        /// </summary>
        /// <value>The description of a budget.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the data source of the budget.
        /// </summary>
        /// <value>The data source of a budget.</value>
        public DataSourceViewModel DataSource { get; set; }

        /// <summary>
        /// Gets or sets the name of the company on which the budget is based.
        /// </summary>
        /// <value>The name of a company on which a budget is based.</value>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the creation date of a budget.
        /// </summary>
        /// <value>The creation date of a budget.</value>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets a collection of budget forms.
        /// </summary>
        /// <value>A collection of budget forms.</value>
        public List<BudgetFormViewModel> Forms { get; } = new List<BudgetFormViewModel>();

        /// <summary>
        /// Gets a collection of dimensions.
        /// </summary>
        /// <value>A collection of dimensions.</value>
        public List<DimensionViewModel> Dimensions { get; } = new List<DimensionViewModel>();

        /// <summary>
        /// Gets a collection of budget periods.
        /// </summary>
        /// <value>A collection of budget periods.</value>
        public List<BudgetPeriodViewModel> Periods { get; } = new List<BudgetPeriodViewModel>();

        /// <summary>
        /// Gets a collection of budget structure nodes.
        /// </summary>
        /// <value>A collection of budget structure nodes.</value>
        public List<BudgetStructureNodeViewModel> BudgetStructureNodes { get; } = new List<BudgetStructureNodeViewModel>();

        /// <summary>
        /// Gets or sets the dimension that's acting as the GL Account dimension.
        /// </summary>
        public DimensionViewModel GLAccountDimension { get; set; }

        /// <summary>
        /// Gets whether or not the current user is an owner.
        /// </summary>
        public bool CurrentUserIsOwner { get; }

        /// <summary>
        /// Gets or sets whether or not the current user is authorized as either an owner or design admin.
        /// </summary>
        public bool IsCurrentUserAuthorized { get; set; }

        #endregion Properties
        #region Constructors

        /// <summary>
        /// Parameterless constructor for model binding and serialization; it leaves OwnerId at zero
        /// and CurrentUserIsOwner false, since both are get-only.
        /// </summary>
        public BudgetViewModel()
        {
        }

        /// <summary>
        /// Creates a new instance of a <see cref="BudgetViewModel" />.
        /// </summary>
        /// <param name="budgetModel">A <see cref="BudgetModel" /> that the view model is based on.</param>
        public BudgetViewModel(dynamic budgetModel)
        {
            // The parameter is dynamic, so a null check and a type check are needed before the
            // cast to BudgetModel.
            if (budgetModel == null)
                throw new ArgumentNullException(nameof(budgetModel));

            // Any type other than BudgetModel is rejected, so the cast below never yields null.
            if (!(budgetModel is BudgetModel))
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(BudgetModel), budgetModel.GetType()));

            var typedModel = budgetModel as BudgetModel;
            Id = typedModel.Id;
            Name = typedModel.Name;
            Description = typedModel.Description;
            DataSource = new DataSourceViewModel(typedModel.DataSource);
            Company = typedModel.Company;
            CreatedDate = typedModel.CreatedDate;
            // Needs a signed-in user in the session; the result is fixed when the view model is
            // built.
            CurrentUserIsOwner = typedModel.IsCurrentUserOwner;
            IsCurrentUserAuthorized = typedModel.IsCurrentUserAuthorized;
            // Each period's position in the service's list is passed as its index, so the order of
            // Periods follows the source order.
            for (var i = 0; i < typedModel.Periods.Count; i++)
                Periods.Add(new BudgetPeriodViewModel(typedModel.Periods[i], i));

            // The GL account dimension is optional, and GLAccountDimension stays null when the
            // model has none.
            if (typedModel.GLAccountDimension != null)
            {
                GLAccountDimension = new DimensionViewModel(typedModel.GLAccountDimension);
            }

            foreach (var dimensionModel in typedModel.Dimensions)
                Dimensions.Add(new DimensionViewModel(dimensionModel));

            // Top-level nodes are created with a null parent.
            foreach (var nodeModel in typedModel.BudgetStructureNodes)
                BudgetStructureNodes.Add(new BudgetStructureNodeViewModel(nodeModel, null));
        }

        #endregion Constructors
        #region Methods

        /// <summary>
        /// True only when a data source is present and its type is a GP type; a missing data source
        /// gives false.
        /// </summary>
        public bool IsGpDataSource()
        {
            return DataSource != null && DataSourceSettings.IsDataSourceTypeGp(DataSource.Type);
        }

        #endregion Methods
    }
}
