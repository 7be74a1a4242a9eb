using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using PririNor.Models;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Functions;

namespace PririNor.Engine
{
    /// <summary>
    /// Decides which queries a function cell queues for prefetching: only NL, NF and GL data
    /// functions inside the rows of a top-level row replicator prefetch, and they prefetch their
    /// own query so the replicated rows find it in the data source's cache.
    /// </summary>
    internal class PrefetchQueryConverter
    {
        /// <summary>
        /// Keyed by the name of each sheet made from a template sheet; each tuple is (first row,
        /// row count) of one row replicator, its row mapped through the sheet's expansions.
        /// </summary>
        private Dictionary<string, List<Tuple<int, int>>> ReplicatorRegions { get; }

        public PrefetchQueryConverter(Dictionary<string, List<ReplicatorModel>> replicators, ExcelNamedRangeCollection namedRanges)
        {
            ReplicatorRegions = new Dictionary<string, List<Tuple<int, int>>>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var kvp in replicators)
            {
                var sheetNames = ExecutionContext.Instance.ReportManager.SheetMappings
                    .Where(m => m.Sheet.Name.Equals(kvp.Key, StringComparison.CurrentCultureIgnoreCase))
                    .Select(m => m.MapSheetName(kvp.Key))
                    .DefaultIfEmpty(kvp.Key);
                foreach (string sheetName in sheetNames)
                {
                    ExecutionContext.Instance.SheetSummaries.TryGetValue(sheetName, out SheetSummary summary);
                    ReplicatorRegions[sheetName] = kvp.Value.Select(r => new Tuple<int, int>(summary?.MapRow(r.Row) ?? r.Row, r.Region)).ToList();
                }
            }
        }

        public bool TryConvert(JetFunction function, IJetRange functionCell, out IQuery[] cacheableQueries)
        {
            cacheableQueries = Array.Empty<IQuery>();
            if ((function is NLFunction || function is NavGLFunction || function is GpGLFunction || function is NFFunction)
                && function.QueryInfo != null
                && IsCellInReplicatedRegion(functionCell))
            {
                cacheableQueries = new IQuery[] { function.QueryInfo };
            }

            return cacheableQueries.Length > 0;
        }

        /// <summary>
        /// The region's last row is included, the row after it is not.
        /// </summary>
        private bool IsCellInReplicatedRegion(IJetRange functionCell)
        {
            using (IJetWorksheet sheet = functionCell.Parent)
                return ReplicatorRegions.TryGetValue(sheet.Name, out var regions)
                    && regions.Any(region => functionCell.Row >= region.Item1 && functionCell.Row < region.Item1 + region.Item2);
        }
    }
}
