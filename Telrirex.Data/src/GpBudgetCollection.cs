/*
 * Holds budgets in a list and looks them up by id. Both the string indexer and Contains match ids
 * with IsEquivalentTo and scan the list in order.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.Serialization; using System.Text; using GartaDex; namespace Telrirex.Data.Ado {

	[DataContract]
	[KnownType(typeof(GpBudget))]
	class GpBudgetCollection : CollectionBase<GpBudget> {
		/// <summary>
		/// Returns the first budget whose Id matches. When no budget matches it throws
		/// ArgumentOutOfRangeException rather than returning null.
		/// </summary>
		public GpBudget this[string budgetId] {
			get {
				foreach (GpBudget budget in this) {
					if (budget.Id.IsEquivalentTo(budgetId))
						return budget;
				}
				throw new ArgumentOutOfRangeException("budgetId");
			}
		}

		public GpBudgetCollection() {
		}

		public GpBudgetCollection(IEnumerable<GpBudget> budgets)
			: base(budgets) {
		}

		public bool Contains(string budgetId) {
			return this.Any(budget => budget.Id.IsEquivalentTo(budgetId));
		}
	}
}
