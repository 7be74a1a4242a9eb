/*
 * Holds one budget, identified by a fixed Id, with a settable description and year. Two budgets
 * are equal when they have the same type, an equivalent Id, an equivalent Description and the same
 * Year.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.Serialization; using System.Text; using GartaDex; namespace Telrirex.Data.Ado {

	[DataContract]
	class GpBudget {
		[DataMember]
		public string Id { get; private set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public int Year { get; set; }

		public GpBudget(string id) {
			Id = id;
		}

		public override bool Equals(object obj) {
			if (obj == null || GetType() != obj.GetType())
				return false;

			GpBudget budget = (GpBudget)obj;
			if (!Id.IsEquivalentTo(budget.Id))
				return false;

	        if (!Description.IsEquivalentTo(budget.Description))
				return false;

			return Year == budget.Year;
		}

		public override int GetHashCode() {
			// A null Description adds 0 to the hash instead of throwing.
			return 0 ^ Id.GetHashCode() ^ (Description != null ? Description.GetHashCode() : 0) ^ Year.GetHashCode();
		}
	}
}
