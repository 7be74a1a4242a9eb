/*
 * Pages the items of a report browser for a grid request. Folders always come before reports, and
 * each group is sorted on its own, either by the single requested sort member or naturally by
 * name. Paging is applied after that ordering, and Total reports the unpaged input count so the
 * grid can size its pager.
 */
using Telrirex.Services.Shared.Web;
using PririNor.Web.Areas.Reports.Models;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PririNor.Web.Areas.ReportsApp.Helpers
{
    public static class ReportGridHelper
    {
        public static DataRequestResult<IReportsItemViewModel> ReportsGridResult(List<IReportsItemViewModel> reportItems, DataRequest request)
        {
            if (reportItems == null)
            {
                throw new ArgumentNullException("reportItems");
            }
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var items = new List<IReportsItemViewModel>();

            // Only exactly one sort member uses the requested ordering. A null list, an empty list
            // or several members all fall back to the natural name sort.
            if (request.SortMembers?.Count == 1)
            {
                var s = request.SortMembers.First();
                // Sorting each group separately keeps folders ahead of reports even for a
                // descending sort.
                items.AddRange(reportItems.AsQueryable().Where(t => t.Type == ReportsItemViewModelType.Folder).OrderBy(s.Member, s.SortDirection));
                items.AddRange(reportItems.AsQueryable().Where(t => t.Type == ReportsItemViewModelType.Report).OrderBy(s.Member, s.SortDirection));
            }
            else
            {
                // Natural Sort the Folders
                items.AddRange(reportItems.Where(t => t.Type == ReportsItemViewModelType.Folder).OrderByNatural(t => t.Name));
                // Natural Sort the Reports
                items.AddRange(reportItems.Where(t => t.Type == ReportsItemViewModelType.Report).OrderByNatural(t => t.Name));
            }

            // With 5 folders and 30 reports, Skip 20 and Take 20 return positions 20 to 34, which
            // are reports 16 to 30 (15 items).
            items = items.Skip(request.Skip ?? 0).Take(request.Take ?? 20).ToList();

            return new DataRequestResult<IReportsItemViewModel>
            {
                Data = items,
                Total = reportItems.Count()
            };
        }
    }
}
