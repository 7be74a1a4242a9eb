using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    [Obfuscation(Exclude = true)]
    public class BudgetFormViewModel
    {
        private List<DimensionValueViewModel> myGLAccounts;
        private List<DimensionViewModel> myFilters;
        private List<DimensionViewModel> myColumns;
        private List<DimensionValueViewModel> myDimensionValues;

        public BudgetFormViewModel()
        {
        }

        /// <summary>
        /// Takes object rather than BudgetFormModel; anything else throws ArgumentException, and
        /// null throws ArgumentNullException.
        /// </summary>
        public BudgetFormViewModel(object budgetFormModel)
        {
            if (budgetFormModel == null)
            {
                throw new ArgumentNullException("budgetFormModel");
            }
            var model = budgetFormModel as BudgetFormModel;
            if (model == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(BudgetFormModel), budgetFormModel.GetType()));
            }
            Id = model.Id;
            Name = model.Name;
            // These three name strings have only getters, so they can be set only here and never
            // come back from a posted form.
            GlAccountNames = model.GlAccountNames;
            ColumnNames = model.ColumnNames;
            FilterNames = model.FilterNames;

            // Each account and dimension value is converted along with its child tree.
            foreach (var glAccount in model.GLAccounts)
            {
                GLAccounts.Add(new DimensionValueViewModel(glAccount));
            }

            foreach (var filter in model.Filters)
            {
                Filters.Add(new DimensionViewModel(filter));
            }

            foreach (var column in model.Columns)
            {
                Columns.Add(new DimensionViewModel(column));
            }

            foreach (var dimensionValue in model.DimensionValues)
            {
                DimensionValues.Add(new DimensionValueViewModel(dimensionValue));
            }

            DefaultAssignmentId = model.DefaultAssignmentId;
            // UnsubmittedEntryCount has no setter, so it is filled only by this constructor and
            // stays zero on forms bound from a request.
            UnsubmittedEntryCount = model.UnsubmittedEntryCount;
            IsTemplate = model.IsTemplate;
            CompletionType = model.CompletionType;
            NodeId = model.NodeId;
        }

        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// List of G/L accounts in the budget form.
        /// </summary>
        public List<DimensionValueViewModel> GLAccounts
        {
            get
            {
                if (myGLAccounts == null)
                {
                    myGLAccounts = new List<DimensionValueViewModel>();
                }
                return myGLAccounts;
            }
        }

        /// <summary>
        /// Gets the list of dimensions that will be used to filter the budget form's data.
        /// </summary>
        public List<DimensionViewModel> Filters
        {
            get
            {
                if (myFilters == null)
                {
                    myFilters = new List<DimensionViewModel>();
                }
                return myFilters;
            }
        }

        /// <summary>
        /// Gets the list of dimensions that will determine the columns displayed for this 
        /// budget form, in addition to the data values used to populate them.
        /// </summary>
        public List<DimensionViewModel> Columns
        {
            get
            {
                if (myColumns == null)
                {
                    myColumns = new List<DimensionViewModel>();
                }

                return myColumns;
            }
        }

        /// <summary>
        /// Lazily created like the other lists, so an empty form converts to empty lists rather
        /// than nulls.
        /// </summary>
        public List<DimensionValueViewModel> DimensionValues
        {
            get
            {
                if (myDimensionValues == null)
                {
                    myDimensionValues = new List<DimensionValueViewModel>();
                }

                return myDimensionValues;
            }
        }

        /// <summary>
        /// Gets or sets a value signifying whether users should enter 
        /// data to only one budget entry at a time, or to all budget 
        /// entries in their respective budget form. 
        /// </summary>
        public CompletionType CompletionType { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the default 
        /// budget assignment role for the budget form.
        /// </summary>
        public long DefaultAssignmentId { get; set; }

        /// <summary>
        /// Gets the number of budget entries that have not been submitted.
        /// </summary>
        public int UnsubmittedEntryCount { get; }

        /// <summary>
        /// Gets or sets a value signifying whether or not this 
        /// budget form is acting as a template.
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>
        /// Gets or sets the node ID.
        /// </summary>
        public long? NodeId { get; set; }

        /// <summary>
        /// Gets the names of all the G/L accounts associated 
        /// with this budget form as 
        /// a single comma-delimited string.
        /// </summary>
        public string GlAccountNames { get; }

        /// <summary>
        /// Gets the names of all the <see cref="Filters"/> associated with this budget form as 
        /// a single comma-delimited string.
        /// </summary>
        public string FilterNames { get; }

        /// <summary>
        /// Gets the names of all the <see cref="Columns"/> associated with this budget form as 
        /// a single comma-delimited string.
        /// </summary>
        public string ColumnNames { get; }

        /// <summary>
        /// Id, Name, IsTemplate, CompletionType, NodeId and the four lists are copied.
        /// DefaultAssignmentId, UnsubmittedEntryCount and the name strings are not carried back to
        /// the model.
        /// </summary>
        internal BudgetFormModel ToModel()
        {
            var budgetForm = new BudgetFormModel(id: Id, name: Name, isTemplate: IsTemplate)
            {
                CompletionType = CompletionType,
                NodeId = NodeId
            };

            // These lines append to the lists already on the new model instead of replacing them.
            budgetForm.GLAccounts.AddRange(GLAccounts.Select(a => a.ToModel()));
            budgetForm.Filters.AddRange(Filters.Select(f => f.ToModel()));
            budgetForm.Columns.AddRange(Columns.Select(c => c.ToModel()));
            budgetForm.DimensionValues.AddRange(DimensionValues.Select(dv => dv.ToModel()));

            return budgetForm;
        }
    }
}
