/*
 * Turns a refresh request into one data-source query per visual and returns the answers in query
 * order. The constructor puts the trigger, all visuals, the data source, the cube and the
 * level-value lookup into one RefreshContext, and the FilterBuilder shares it. Refresh picks the
 * visuals. Query builds each one's query through CreateQuery, which adds the visual's own
 * dimension filters and the filters of its slicers. A slicer's answer is synchronized before the
 * next visual in the list is queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.RefreshManagement
{
    /// <summary>
    /// Refreshes dashboard visuals against one cube: picks the visuals the refresh type names, runs
    /// one query per visual with its own dimension filters and those of the slicers linked to it,
    /// and brings each slicer's selection in line with its new values.
    /// </summary>
    internal class RefreshManager
    {
        private const string ClassName = "RefreshManager";

        private RefreshType RefreshType { get; }

        private RefreshContext Context { get; }

        private FilterBuilder Filters { get; }

        public RefreshManager(RefreshType refreshType, string triggeringVisualId, IEnumerable<DataVisualBase> allDataVisuals, IJetDataSource dataSource, TableInfo cube, Func<string, string, KeyValuePair<string, string>[]> getLevelValues, bool ceipOptIn)
        {
            ServiceLogger.LogEnterMethod(ClassName, "RefreshManager", "Type: {0}, CEIP: {1}", refreshType, ceipOptIn);
            RefreshType = refreshType;
            Context = new RefreshContext(triggeringVisualId, allDataVisuals, dataSource, cube, getLevelValues);
            Filters = new FilterBuilder(Context);
        }

        /// <summary>
        /// Slicers are queried first, so the visuals they filter use their synchronized selection.
        /// Without a triggering visual every visual is refreshed.
        /// </summary>
        public IEnumerable<DataVisualResult> Refresh()
        {
            DataVisualBase trigger = Context.TriggeringVisual;
            // For AllVisuals, or when no visual triggered the refresh, every visual is taken. For
            // any other type only the trigger's associations are taken, and the trigger itself is
            // put in front only for VisualAndAssociations.
            IEnumerable<DataVisualBase> visuals = RefreshType == RefreshType.AllVisuals || trigger == null
                ? Context.AllDataVisuals
                : AssociationUtility.GetAssociations(trigger, Context.AllDataVisuals);
            if (trigger != null && RefreshType == RefreshType.VisualAndAssociations)
            {
                visuals = new[] { trigger }.Concat(visuals);
            }

            var results = new List<DataVisualResult>();
            // Nulls are dropped and repeats removed, since the trigger can also be among its own
            // associations. OrderBy is stable, so slicers (key 0) come before other visuals (key
            // 1) and each group keeps its order; ToList fixes the list before any query runs.
            foreach (DataVisualBase visual in visuals.Where(v => v != null).Distinct().OrderBy(v => IsSlicer(v) ? 0 : 1).ToList())
            {
                DataVisualResult result = new DataVisualResult(visual.Id, Query(visual));
                if (IsSlicer(visual))
                {
                    // This runs inside the loop, so visuals queried later in the same pass already
                    // see the slicer's updated selection.
                    FilterBuilder.SynchronizeSlicerFilterValues(visual, result);
                }

                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// A performance tile with a target measure answers its value and its target value.
        /// </summary>
        private object Query(DataVisualBase visual)
        {
            QueryInfo query = CreateQuery(visual, GetFields(visual));
            object data = Context.DataSource.ExecuteQuery(query);
            // A tile with Measure Sales and TargetMeasure Quota returns a two-element array: the
            // Sales answer, then the Quota answer. Without a target measure the single answer is
            // returned as is.
            if (visual is PerformanceTile tile && !string.IsNullOrEmpty(tile.TargetMeasure))
            {
                // The target query is built here rather than through CreateQuery, so it gets the
                // tile's target dimension filters but no slicer filters.
                QueryInfo targetQuery = new QueryInfo(QueryTypes.Records, Context.Table, new[] { tile.TargetMeasure });
                Filters.ApplyTargetDimensionFilters(tile, targetQuery);
                data = new[] { data, Context.DataSource.ExecuteQuery(targetQuery) };
            }

            return data;
        }

        private QueryInfo CreateQuery(DataVisualBase visual, IEnumerable<string> fields)
        {
            var query = new QueryInfo(QueryTypes.Records, Context.Table, fields);
            Filters.ApplyDimensionFilters(visual, query);
            IEnumerable<DataVisualBase> associations = AssociationUtility.GetAssociations(visual, Context.AllDataVisuals);
            // A slicer is filtered by the related slicers AssociationUtility finds for it. Any
            // other visual is filtered only by the slicers among its own associations.
            IEnumerable<DataVisualBase> slicers = IsSlicer(visual)
                ? AssociationUtility.GetRelatedSlicers(visual, associations, Context.AllDataVisuals)
                : associations.Where(IsSlicer);
            Filters.ApplySlicerFilters(visual, query, slicers.Where(s => s != null).Distinct().ToList());
            return query;
        }

        private static IEnumerable<string> GetFields(DataVisualBase visual)
        {
            switch (visual)
            {
                case ChartBase chart:
                    // Category members come before value members, and empty names are dropped.
                    return chart.CategoryAxisMembers.Concat(chart.ValueAxisMembers).Where(f => !string.IsNullOrEmpty(f)).ToList();
                case Slicer slicer:
                    // A slicer on a hierarchy level queries that level, otherwise its member.
                    return new[] { string.IsNullOrEmpty(slicer.HierarchyLevel) ? slicer.Member : slicer.HierarchyLevel };
                case PerformanceTile tile:
                    return new[] { tile.Measure };
                default:
                    return Enumerable.Empty<string>();
            }
        }

        private static bool IsSlicer(DataVisualBase visual)
        {
            // Plain and range slicers are treated alike for ordering, synchronization and slicer
            // filtering.
            return visual.VisualType == VisualType.Slicer || visual.VisualType == VisualType.RangeSlicer;
        }
    }
}
