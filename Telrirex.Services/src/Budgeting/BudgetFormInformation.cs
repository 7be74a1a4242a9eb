/*
 * Gathers what is needed to render one budget form assignment: account and period labels, filter
 * and column dimension values, the assigned amount, a breadcrumb path and a layout sized from
 * those counts. Everything is computed once in the constructor from the assignment, the form model
 * and the client culture, and the properties stay fixed afterwards. Dimension labels are wrapped
 * in the Segment caption only when the budget's data source type passes IsDataSourceTypeGp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;

namespace Telrirex.Services.Budgeting
{
    internal class BudgetFormInformation
    {
        public String Path { get; private set; }
        public Decimal Allocation { get; private set; }
        public IEnumerable<String> Periods { get; private set; }
        public IEnumerable<String> GlAccounts { get; private set; }
        public IEnumerable<KeyValuePair<String,String>> FilterDimensions { get; private set; }
        public IEnumerable<KeyValuePair<String,String[]>> ColumnDimensions { get; private set; }
        public BudgetFormLayout Layout{ get; private set; }
        public CaptionDictionary<BudgetFormCaptionKey> Captions { get; private set; }

        public BudgetFormInformation(BudgetFormAssignment assignment, BudgetFormModel formModel, CultureInfo clientCulture, CaptionDictionary<BudgetFormCaptionKey> captions)
        {
            this.GlAccounts = assignment.Form.GLAccounts.Select(a => a.DimensionValue.Value);
            // Annual periods show their stored name; any other period shows its start date as
            // abbreviated month name and four-digit year in the client culture.
            this.Periods = assignment.Form.Budget.Periods.Select(p => (p.Type == (Int64)BudgetPeriodType.Annual) ? p.Name : p.StartDate.ToString(@"MMM yyyy", clientCulture));

            var useCodes = DataSourceSettings.IsDataSourceTypeGp((DataSourceType)assignment.Form.Budget.DataSource.Type);
            // Keys are filter names, passed through the Segment caption format when useCodes is
            // set, and each filter keeps only its first value; ToDictionary throws if two filters
            // produce the same key.
            this.FilterDimensions = useCodes ? formModel.Filters.ToDictionary(f => String.Format(captions[BudgetFormCaptionKey.Segment], f.Name), f => f.Values.FirstOrDefault().Value) : formModel.Filters.ToDictionary(f => f.Name, f => f.Values.FirstOrDefault().Value);
            this.ColumnDimensions = useCodes ? formModel.Columns.Select(c => new KeyValuePair<String, String[]>(String.Format(captions[BudgetFormCaptionKey.Segment], c.Name), c.Values.Select(v => v.Value).ToArray())) : formModel.Columns.Select(c => new KeyValuePair<String, String[]>(c.Name, c.Values.Select(v => v.Value).ToArray()));

            this.Allocation = assignment.BudgetingAmount;

            this.Path = GetWorkItemPath(assignment);

            // Layout gets the period, account and filter counts, the value count of each column
            // dimension in order, and whether the allocation is nonzero; Periods and GlAccounts
            // are lazy Select queries, so each Count() enumerates the source again.
            this.Layout = new BudgetFormLayout(this.Periods.Count(), this.GlAccounts.Count(), this.FilterDimensions.Count(), this.ColumnDimensions.Select(d => d.Value.Count()), this.Allocation != 0M);
            this.Captions = captions;
        }

        /// <summary>
        /// Walks from the assignment's node up through ParentNode to the root, adds the budget name
        /// last, then reverses; budget "Plan" with nodes Company &gt; Sales &gt; East and the
        /// assignment on East collects East, Sales, Company, Plan and yields "Plan / Company /
        /// Sales / East".
        /// </summary>
        private static String GetWorkItemPath(BudgetFormAssignment assignment)
        {
            var names = new List<String>();
            for (var node = assignment.BudgetStructureNode; node != null; node = node.ParentNode)
            {
                names.Add(node.Name);
            }
            names.Add(assignment.Form.Budget.Name);

            return IEnumerableExtensions.Join(Enumerable.Reverse(names), " / ", null);
        }
    }
}
