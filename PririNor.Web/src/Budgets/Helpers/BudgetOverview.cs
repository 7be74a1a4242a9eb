/*
 * Flattens a budget's structure tree and its form assignments into one list of overview rows with
 * per-period sums, then appends a grand-total row. Populate wraps the budget's top-level structure
 * nodes under a synthetic root with id zero, sends assignments that have no node to that root, and
 * hands the tree to a recursive walk. The walk adds each node's assignments and subtree to the
 * list before the node itself, so a row's sums and status are complete before they are added to
 * its parent. Sums are matched across rows by period position, not by period id.
 */
using System.Collections.Generic;
using System.Linq;
using PririNor.Web.Areas.Budgets.Models;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Budgets.Helpers
{
    internal static class BudgetOverview
    {
        /// <summary>
        /// Id of the synthetic root. Structure ids are negated in overview rows and zero stays
        /// zero, so the root's overview row also has id zero, which UpdateOverviewNodeSums and
        /// AddBudgetTotalRow compare against.
        /// </summary>
        private const long myRootId = 0L;

        internal static void Populate(BudgetServiceClient client, long budgetId, List<BudgetOverviewNodeViewModel> overviewNodes)
        {
            var budgetModel = client.ReadBudget(budgetId);
            // Only the top-level nodes are reparented to the root; deeper nodes keep their own
            // parent ids.
            budgetModel.BudgetStructureNodes.ForEach(n => n.ParentId = myRootId);
            var rootNode = new BudgetStructureNodeModel(myRootId, budgetModel.Name, budgetModel.Id, null);
            rootNode.ChildNodes.AddRange(budgetModel.BudgetStructureNodes);
            var structureNodeRootCollection = new List<BudgetStructureNodeModel> {rootNode};
            var assignments = client.ReadBudgetFormAssignments(budgetId).OrderByNatural(a => a.Name).ToArray();
            // Assignments not attached to any structure node are attached to the root, so they are
            // listed as its direct rows and feed the total row.
            assignments.Where(a => !a.NodeId.HasValue).ForEach(a => a.NodeId = myRootId);
            var periodIds = budgetModel.Periods.Select(p => p.Id).ToArray();
            PopulateFlatOverviewNodes(client, overviewNodes, structureNodeRootCollection, assignments, periodIds);
            AddBudgetTotalRow(overviewNodes, myRootId);
        }

        private static void PopulateFlatOverviewNodes(BudgetServiceClient client,
                                                      List<BudgetOverviewNodeViewModel> overviewNodes,
                                                      List<BudgetStructureNodeModel> structureNodes,
                                                      BudgetFormAssignmentModel[] assignments,
                                                      long[] periodIds,
                                                      BudgetOverviewNodeViewModel parentOverviewNode = null)
        {
            structureNodes.ForEach(structureNode =>
            {
                // Structure ids are negated, so node 7 becomes -7 and its parent 3 becomes -3; a
                // structure row and an assignment row sharing id 7 then stay distinct.
                var overviewNode = new BudgetOverviewNodeViewModel(structureNode.Id * -1, structureNode.ParentId * -1, structureNode.Name);
                assignments
                    .Where(a => a.NodeId == structureNode.Id)
                    .ForEach(a =>
                    {
                        // Only in-progress or complete assignments have their sums loaded; any
                        // other status still gets one zero entry per period.
                        var displaySums = a.Status == BudgetAssignmentStatus.InProgress || a.Status == BudgetAssignmentStatus.Complete;
                        var overviewAssignmentNode = new BudgetOverviewNodeViewModel(a.Id, overviewNode.Id, a.Name, a.Status);
                        UpdateAssignmentNodePeriodSums(client, a.Id, periodIds, overviewAssignmentNode, displaySums);
                        UpdateOverviewNodeSums(overviewNode, overviewAssignmentNode);
                        overviewNodes.Add(overviewAssignmentNode);
                    });
                if (structureNode.ChildNodes.Count > 0)
                {
                    PopulateFlatOverviewNodes(client, overviewNodes, structureNode.ChildNodes, assignments, periodIds, overviewNode);
                }
                // Direct children are already in the list here, because the assignment loop and
                // the recursive call add their rows before this node's row.
                updateOverviewNodeStatus(overviewNode, overviewNodes.Where(o => o.ParentId == overviewNode.Id).ToList());
                overviewNodes.Add(overviewNode);
                // This node's sums reach its parent only after its own subtree has been summed
                // into it.
                if (parentOverviewNode != null)
                {
                    UpdateOverviewNodeSums(parentOverviewNode, overviewNode);
                }
            });
        }

        private static void updateOverviewNodeStatus(BudgetOverviewNodeViewModel overviewNode, List<BudgetOverviewNodeViewModel> childOverviewNodes)
        {
            // No child with a status gives null; children that are all Complete, Locked or
            // statusless give Locked, so Complete plus Locked gives Locked while Complete plus
            // InProgress gives InProgress.
            if (!childOverviewNodes.Any(n => n.Status.HasValue))
            {
                overviewNode.Status = null;
            }
            else if (childOverviewNodes.All(n => !n.Status.HasValue || n.Status == BudgetAssignmentStatus.Complete || n.Status == BudgetAssignmentStatus.Locked))
            {
                overviewNode.Status = BudgetAssignmentStatus.Locked;
            }
            else
            {
                overviewNode.Status = BudgetAssignmentStatus.InProgress;
            }
        }

        private static void UpdateAssignmentNodePeriodSums(BudgetServiceClient client, long assignmentId, long[] periodIds, BudgetOverviewNodeViewModel assignmentNode, bool displaySums)
        {
            // The service result is read in step with periodIds, so it must hold at least one sum
            // per period; when sums are hidden no call is made. Example: sums 10 and 5 give two
            // period entries and TotalSum 15.
            var sums = displaySums ? client.LoadAssignmentBudgetEntrySums(assignmentId, periodIds) : new decimal[0];
            for (var periodIndex = 0; periodIndex < periodIds.Length; periodIndex++)
            {
                var sum = displaySums ? sums[periodIndex] : decimal.Zero;
                assignmentNode.Periods.Add(new BudgetOverviewNodePeriodViewModel
                {
                    PeriodId = periodIds[periodIndex],
                    Sum = sum
                });
                assignmentNode.TotalSum += sum;
            }
        }

        private static void UpdateOverviewNodeSums(BudgetOverviewNodeViewModel overviewNode, BudgetOverviewNodeViewModel childOverviewNode)
        {
            // The root row's sums stay empty; the budget total is built from the root's children
            // by AddBudgetTotalRow instead.
            if (overviewNode.Id != myRootId)
            {
                UpdateSums(overviewNode, childOverviewNode);
            }
        }

        private static void AddBudgetTotalRow(List<BudgetOverviewNodeViewModel> overviewNodes, long rootId)
        {
            var totalNode = new BudgetOverviewNodeViewModel(null, null, StringResources.BudgetTotalCaption) {Status = null};
            // Rows directly under the root with at least one period are summed; a structure node
            // with no assignments in its subtree has no periods and is skipped. The total row has
            // null id and parent and is appended last.
            overviewNodes.Where(n => n.ParentId == rootId && n.Periods.Count > 0).ForEach(n => UpdateSums(totalNode, n));
            overviewNodes.Add(totalNode);
        }

        private static void UpdateSums(BudgetOverviewNodeViewModel overviewNode, BudgetOverviewNodeViewModel childOverviewNode)
        {
            for (var periodsIndex = 0; periodsIndex < childOverviewNode.Periods.Count; periodsIndex++)
            {
                var p = childOverviewNode.Periods[periodsIndex];
                // Parent period entries are created lazily by position: a parent with no periods
                // takes child sums [10, 5], then a second child [1, 2] makes them [11, 7]. This
                // relies on every row listing its periods in the same order.
                if (overviewNode.Periods.Count == periodsIndex)
                {
                    overviewNode.Periods.Add(new BudgetOverviewNodePeriodViewModel
                    {
                        PeriodId = p.PeriodId
                    });
                }
                overviewNode.Periods[periodsIndex].Sum += p.Sum;
            }
            overviewNode.TotalSum += childOverviewNode.TotalSum;
        }
    }
}
