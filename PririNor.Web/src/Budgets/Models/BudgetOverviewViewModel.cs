/*
 * Holds budget overview data: periods, and nodes linked by ParentId that each carry one sum per
 * period plus a total. BudgetPeriodViewModel wraps a BudgetPeriodModel, gives the period a display
 * name and records the path of that period's sum within a node's Periods list. Its ToModel
 * rebuilds the service model. BudgetOverviewNodeViewModel keeps its status caption in step with
 * Status.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models {
    [Obfuscation(Exclude = true)]
    public class BudgetOverviewNodePeriodViewModel {
        public long PeriodId { get; set; }
        public decimal Sum { get; set; }
    }

    [Obfuscation(Exclude = true)]
    public class BudgetPeriodViewModel {
        /// <summary>
        /// Filled with the period's index, e.g. index 2 gives Periods[2].Sum, the path of that
        /// period's Sum inside a node's Periods list.
        /// </summary>
        private const string PeriodSumPropertyPath = "Periods[{0}].Sum";

        public long Id { get; set; }
        public BudgetPeriodType PeriodType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Name { get; set; }
        public string SumPropertyName { get; set; }

        public BudgetPeriodViewModel() {}

        public BudgetPeriodViewModel(object budgetPeriodModel, int index) {
            var forecastPeriodModel = budgetPeriodModel as BudgetPeriodModel;
            if (forecastPeriodModel == null) {
                throw new ArgumentException(String.Format("Expected a {0}, received a {1} instead.", typeof(BudgetPeriodModel), budgetPeriodModel.GetType()));
            }

            Id = forecastPeriodModel.Id;
            PeriodType = forecastPeriodModel.PeriodType;
            StartDate = forecastPeriodModel.StartDate;
            EndDate = forecastPeriodModel.EndDate;
            // Custom periods keep their own name; others are named from the start date as
            // abbreviated month and four-digit year, formatted with the current culture.
            Name = PeriodType == BudgetPeriodType.Custom
                ? forecastPeriodModel.Name
                : forecastPeriodModel.StartDate.ToString("MMM yyyy");
            SumPropertyName = string.Format(PeriodSumPropertyPath, index);
        }

        /// <summary>
        /// SumPropertyName is not part of the service model and is dropped.
        /// </summary>
        internal BudgetPeriodModel ToModel() => new BudgetPeriodModel(Id, PeriodType, Name, StartDate, EndDate);
    }

    [Obfuscation(Exclude = true)]
    public class BudgetOverviewNodeViewModel {
        public long? Id { get; set; }
        public long? ParentId { get; set; }
        public string Name { get; set; }

        private BudgetAssignmentStatus? myStatus;

        public BudgetAssignmentStatus? Status {
            get { return myStatus; }
            // Setting Status also refreshes StatusCaption; a null status gives an empty caption.
            set {
                myStatus = value;
                StatusCaption = value?.ToCaptionString() ?? String.Empty;
            }
        }

        public string StatusCaption { get; private set; }

        private List<BudgetOverviewNodePeriodViewModel> myPeriods;

        public List<BudgetOverviewNodePeriodViewModel> Periods {
            get { return myPeriods ?? (myPeriods = new List<BudgetOverviewNodePeriodViewModel>()); }
        }

        public decimal TotalSum { get; set; }

        /// <summary>
        /// Status defaults to InProgress and goes through the setter, so StatusCaption is filled as
        /// soon as the node is built.
        /// </summary>
        public BudgetOverviewNodeViewModel(long? id, long? parentId, string name, BudgetAssignmentStatus status = BudgetAssignmentStatus.InProgress) {
            Id = id;
            ParentId = parentId;
            Name = name;
            Status = status;
        }
    }
}
