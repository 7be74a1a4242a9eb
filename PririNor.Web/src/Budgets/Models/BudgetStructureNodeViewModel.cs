using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>View model for a node of the budget structure.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BudgetStructureNodeViewModel
    {
        private List<BudgetStructureNodeViewModel> myChildNodes;

        /// <summary>The model node Id</summary>
        public long? Id { get; set; }
        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>Gets or sets the budget identifier.</summary>
        /// <value>The budget identifier.</value>
        public long BudgetId { get; set; }

        /// <summary>Gets or sets the parent identifier.</summary>
        /// <value>The parent identifier.</value>
        public long? ParentId { get; set; }

        /// <summary>
        /// Gets the list of child nodes.
        /// </summary>
        /// <value>
        /// The child nodes.
        /// </value>
        public List<BudgetStructureNodeViewModel> ChildNodes
        {
            get
            {
                // Created lazily so ChildNodes is never null, even for instances built through the
                // parameterless constructor or by a model binder.
                return myChildNodes ?? (myChildNodes = new List<BudgetStructureNodeViewModel>());
            }
        }

        /// <summary>Gets or sets the order number.</summary>
        /// <value>The order number.</value>
        public int? OrderNumber { get; set; }

        /// <summary>Gets or sets the created date.</summary>
        /// <value>The created date.</value>
        public DateTime? CreatedDate { get; set; }

        /// <summary>Gets a value indicating whether this instance has children.</summary>
        /// <value>
        ///   <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        public bool HasChildren { get; private set; }

        /// <summary>Gets the assignment identifier for nodes representing assignments.</summary>
        /// <value>The assignment identifier.</value>
        public long? AssignmentId { get; private set; }

        /// <summary>Gets a value indicating whether this instance has been submitted.</summary>
        /// <value>
        ///   <c>true</c> if this instance has been submitted; otherwise, <c>false</c>.
        /// </value>
        public bool HasBeenSubmitted { get; private set; }

        /// <summary>Gets the number of child nodes that represent assignments.</summary>
        /// <value>The number of assignment child nodes.</value>
        public int WorkItemCount { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="BudgetStructureNodeViewModel"/> class.</summary>
        public BudgetStructureNodeViewModel()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="BudgetStructureNodeViewModel"/> class.</summary>
        /// <param name="nodeModel">The node model.</param>
        /// <param name="assignments">The list of assignments to use as a source for leaf nodes.</param>
        /// <exception cref="System.ArgumentNullException">if nodeModel is null</exception>
        /// <exception cref="System.ArgumentException">if nodeModel is not a <see cref="BudgetStructureNodeModel"/></exception>
        public BudgetStructureNodeViewModel(dynamic nodeModel, BudgetFormAssignmentViewModel[] assignments = null)
        {
            if (nodeModel == null)
            {
                throw new ArgumentNullException(nameof(nodeModel));
            }

            // The parameter is dynamic, but only a BudgetStructureNodeModel is accepted. Any other
            // type is rejected rather than bound by member name.
            var node = nodeModel as BudgetStructureNodeModel;
            if (node == null)
            {
                throw new ArgumentException($"Expected a {typeof(BudgetStructureNodeModel)}, received a {nodeModel.GetType()} instead.");
            }

            Id = node.Id;
            Name = node.Name;
            BudgetId = node.BudgetId;
            ParentId = node.ParentId;

            if (assignments != null)
            {
                // Assignments are sorted by natural name order before filtering, so leaf nodes
                // appear in that order, e.g. "Form 2" before "Form 10". Only assignments whose
                // NodeId equals this node's Id become leaves here; the same array is passed down
                // so each subtree picks its own.
                assignments.OrderByNatural(a => a.Name)
                    .Where(a => a.NodeId == this.Id)
                    .ForEach(a =>
                    {
                        // Leaf nodes reuse Id for the form identifier and keep the assignment
                        // identifier in AssignmentId, which is what tells leaves apart from
                        // structure nodes.
                        ChildNodes.Add(new BudgetStructureNodeViewModel
                        {
                            Id = a.FormId,
                            Name = a.Name,
                            BudgetId = node.BudgetId,
                            ParentId = node.Id,
                            AssignmentId = a.Id,
                            HasBeenSubmitted = a.LastSubmission.HasValue
                        });
                    });
            }

            // Structure children are added after the assignment leaves, so in ChildNodes the
            // leaves always come before the subnodes.
            node.ChildNodes.ForEach(child =>
                {
                    ChildNodes.Add(new BudgetStructureNodeViewModel(child, assignments));
                });

            OrderNumber = node.OrderNumber;
            CreatedDate = node.CreatedDate;
            // Counted after both leaves and subnodes are added. A node with only assignments still
            // reports children.
            HasChildren = ChildNodes.Count > 0;
            // Counts only direct assignment leaves, not those of deeper nodes. For example, two
            // forms on this node and three on a child give 2.
            WorkItemCount = ChildNodes.Where(c => c.AssignmentId != null).Count();
        }

    }
}
