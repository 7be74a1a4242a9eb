/*
 * Answers budgeting queries and builds staged budget numbers from the entity collections of an
 * IBudgetDataProvider. ExecuteQuery sends GL queries and lookup queries to separate paths, and
 * each path limits the budgets it can see by an optional user id. A GL query resolves the budget,
 * its periods and its dimension filters into sets of dimension value ids, turns those into
 * matching dimension sets, then either sums the matching budget numbers or maps them to entries.
 * GetStagedNumber finds or builds the dimension set for a staged entry. Dimension sets found or
 * built on either path go into a per-instance cache keyed by id arrays compared as sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDexResources = GartaDex.Resources;

namespace Telrirex.Services.Budgeting {
	internal class BudgetDataSource : IBudgetDataSource {
		/// <summary>
		/// Source of every collection queried here: budgets, periods, dimensions, dimension values,
		/// dimension sets and budget numbers.
		/// </summary>
		private IBudgetDataProvider DataProvider { get; set; }

		/// <summary>
		/// Null when built with the one-argument constructor; GL queries then apply no user
		/// restriction, while lookup queries always compare against it.
		/// </summary>
		private long? UserId { get; set; }

		// NOTE: This cache is not thread safe. In the case of asynchronous execution using a shared
		// data source, it should be augmented with some locking.
		private Dictionary<long[], DimensionSet> myDimensionSetCache;
		/// <summary>
		/// Created on first use with a comparer that treats id arrays as sets, so [3,8] and [8,3]
		/// share one entry; it lives as long as this instance.
		/// </summary>
		private Dictionary<long[], DimensionSet> DimensionSetCache {
			get {
				return myDimensionSetCache ?? (myDimensionSetCache = new Dictionary<long[], DimensionSet>(
					new DimensionValueIdSetEqualityComparer()));
			}
		}

		public BudgetDataSource(IBudgetDataProvider dataProvider) {
			DataProvider = dataProvider;
		}

		public BudgetDataSource(IBudgetDataProvider dataProvider, Int64 userId) : this(dataProvider) {
			UserId = userId;
		}

		/// <summary>
		/// Picks a path by the runtime type of queryInfo; a query of neither type yields a result
		/// wrapping null.
		/// </summary>
		public Shared.Models.Budgeting.BudgetQueryResult ExecuteQuery(Shared.Models.Budgeting.BudgetQueryInfo queryInfo) {
			BudgetGLQueryInfo glQueryInfo = queryInfo as BudgetGLQueryInfo;
			if (glQueryInfo != null) {
				return ExecuteBudgetGLQuery(glQueryInfo);
			}

			BudgetLookupQueryInfo lookupQueryInfo = queryInfo as BudgetLookupQueryInfo;
			if (lookupQueryInfo != null) {
				return ExecuteBudgetLookupQuery(lookupQueryInfo);
			}

			return new Shared.Models.Budgeting.BudgetQueryResult((Object)null);
		}

		/// <summary>
		/// Rows are object arrays; a named budget the user cannot see gives an empty row set here,
		/// unlike the GL path, which raises BudgetNotFoundFault.
		/// </summary>
		private Shared.Models.Budgeting.BudgetQueryResult ExecuteBudgetLookupQuery(BudgetLookupQueryInfo queryInfo) {
			if (queryInfo.QueryType == BudgetLookupQueryType.Budgets) {
				// One row of name and integer budget type for each budget the user owns or is
				// listed on.
				return new Shared.Models.Budgeting.BudgetQueryResult(DataProvider.Budgets
					.Where(b => b.OwnerId == UserId || b.Users.Any(u => u.Id == UserId))
					.AsEnumerable()
					.Select(b => new object[] { b.Name, (Int32)b.GetBudgetType() })
					.ToArray());
			}

			BudgetEntity budget = DataProvider.Budgets
				.Where(b => b.OwnerId == UserId || b.Users.Any(u => u.Id == UserId))
				.FirstOrDefault(b => b.Name == queryInfo.Budget);

			if (budget == null) {
				return new Shared.Models.Budgeting.BudgetQueryResult(new Object[0][]);
			}

			switch (queryInfo.QueryType) {
				case BudgetLookupQueryType.Periods:
					return new Shared.Models.Budgeting.BudgetQueryResult(DataProvider.BudgetPeriods
						.Where(p => p.BudgetId == budget.Id)
						.AsEnumerable()
						.Select(p => new object[] { p.StartDate, p.EndDate })
						.ToArray());

				// Main account dimensions are left out; the rest are narrowed in memory to those
				// attached to the budget and returned as code and name.
				case BudgetLookupQueryType.Dimensions:
					return new Shared.Models.Budgeting.BudgetQueryResult(DataProvider.Dimensions
						.Where(d => !d.IsMainAccount)
						.AsEnumerable()
						.Where(d => budget.Dimensions.Select(bd => bd.Id).Contains(d.Id))
						.Select(d => new object[] { d.Code, d.Name })
						.ToArray());

				case BudgetLookupQueryType.FormLineCodes:
				// Both cases return code and value rows for one dimension: FormLineCodes uses the
				// budget's main account dimension, DimensionValues uses the dimension code the
				// caller named.
				case BudgetLookupQueryType.DimensionValues: {
					String dimension;

					if (queryInfo.QueryType == BudgetLookupQueryType.FormLineCodes) {
						Dimension mainAccountDimension = DataProvider.Dimensions
							.FirstOrDefault(d => d.BudgetId == budget.Id && d.IsMainAccount);

						if (mainAccountDimension == null) {
							throw new FaultException<DimensionNotFoundFault>(new DimensionNotFoundFault());
						}

						dimension = mainAccountDimension.Code;
					} else {
						dimension = queryInfo.Dimension;
					}

					return new Shared.Models.Budgeting.BudgetQueryResult(DataProvider.DimensionValues
						.Where(dv => dv.Dimension.BudgetId == budget.Id && dv.Dimension.Code == dimension)
						.AsEnumerable()
						.Select(d => new object[] { d.Code, d.Value })
						.ToArray());
				}

				default:
					return new Shared.Models.Budgeting.BudgetQueryResult(new Object[0][]);
			}
		}

		/// <summary>
		/// A missing budget or main account dimension raises a fault, while an empty account filter
		/// or no period in range gives the empty result for the query type.
		/// </summary>
		private Shared.Models.Budgeting.BudgetQueryResult ExecuteBudgetGLQuery(BudgetGLQueryInfo queryInfo) {
			var budgets = DataProvider.Budgets.AsQueryable();
			if (UserId != null) {
				budgets = budgets.Where(b => b.OwnerId == UserId || b.Users.Any(u => u.Id == UserId));
			}

			BudgetEntity budget = budgets.FirstOrDefault(b => b.Name == queryInfo.Budget);
			if (budget == null) {
				throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
			}

			if (String.IsNullOrEmpty(queryInfo.AccountNumberFilter)) {
				return GetEmptyGLResult(queryInfo.QueryType);
			}

			IEnumerable<Int64> matchingPeriodIds;
			if (!TryGetBudgetPeriodIds(budget.Id, queryInfo.StartDate, queryInfo.EndDate, out matchingPeriodIds)) {
				return GetEmptyGLResult(queryInfo.QueryType);
			}

			Dimension mainAccountDimension = DataProvider.Dimensions
				.FirstOrDefault(d => d.BudgetId == budget.Id && d.IsMainAccount);

			if (mainAccountDimension == null) {
				throw new FaultException<DimensionNotFoundFault>(new DimensionNotFoundFault());
			}

			// The account number filter always applies to the main account dimension; caller
			// dimension filters are combined with it, and filters on the same dimension are later
			// intersected.
			StringFilterPair[] filters = new[] {
				new StringFilterPair(mainAccountDimension.Code, queryInfo.AccountNumberFilter)
			};

			if (queryInfo.DimensionFilters != null) {
				filters = queryInfo.DimensionFilters.Union(filters).ToArray();
			}

			var dimensionValueIdSets = GetDimensionValueIdSets(budget, filters);
			// matchExact is false, so a budget number matches when its dimension set contains all
			// values of one id set, even if the set holds more values.
			var query = new BudgetQuery(budget.Id, matchingPeriodIds, dimensionValueIdSets,
				matchExact: false, includeUnapproved: queryInfo.IncludeUnapproved);

			if (queryInfo.QueryType == BudgetGLQueryType.Balance) {
				return new Shared.Models.Budgeting.BudgetQueryResult(GetBudgetBalance(query));
			}
			if (queryInfo.QueryType == BudgetGLQueryType.Entries) {
				return new Shared.Models.Budgeting.BudgetQueryResult(GetBudgetEntries(query));
			}

			return GetEmptyGLResult(queryInfo.QueryType);
		}

		/// <summary>
		/// Balance queries get 0 and any other type gets an empty entry sequence, so callers see
		/// the same result shape whether or not data matched.
		/// </summary>
		private Shared.Models.Budgeting.BudgetQueryResult GetEmptyGLResult(BudgetGLQueryType queryType) {
			return queryType == BudgetGLQueryType.Balance
				? new Shared.Models.Budgeting.BudgetQueryResult(Decimal.Zero)
				: new Shared.Models.Budgeting.BudgetQueryResult(Enumerable.Empty<BudgetEntry>());
		}

		private Decimal GetBudgetBalance(BudgetQuery query) {
			var budgetNumbers = GetBudgetNumbers(query);

			// With no matching numbers the balance is 0; otherwise it is the plain sum of
			// DeltaAmount, for example 100, -30 and 5 give 75.
			return budgetNumbers.Select(bn => bn.DeltaAmount).DefaultIfEmpty(Decimal.Zero).Sum();
		}

		/// <summary>
		/// Runs GetBudgetNumbers once and copies each number into a BudgetEntry, returning an array
		/// so the result is fully built before it leaves.
		/// </summary>
		private IEnumerable<BudgetEntry> GetBudgetEntries(BudgetQuery query) {
			List<BudgetEntry> entries = new List<BudgetEntry>();

			var budgetNumbers = GetBudgetNumbers(query);

			foreach (var budgetNumber in budgetNumbers) {
				String contributors = String.Empty;
				// Only the first contributor is shown: their full name, or Domain\Name when the
				// full name is null or empty; no contributor leaves an empty string. Approvers
				// below follow the same rule.
				var firstOrDefaultContributor = budgetNumber.Assignment.Contributors.FirstOrDefault();
				if (firstOrDefaultContributor != null) {
					contributors =
						!String.IsNullOrEmpty(firstOrDefaultContributor.FullName)
						? firstOrDefaultContributor.FullName
						: firstOrDefaultContributor.Domain + "\\" + firstOrDefaultContributor.Name;
				}

				String approvers = String.Empty;
				var firstOrDefaultApprover = budgetNumber.Assignment.Approvers.FirstOrDefault();
				if (firstOrDefaultApprover != null) {
					approvers =
						!String.IsNullOrEmpty(firstOrDefaultApprover.FullName)
						? firstOrDefaultApprover.FullName :
						firstOrDefaultApprover.Domain + "\\" + firstOrDefaultApprover.Name;
				}

				// Each dimension value is reported under its dimension's Name, not its Code.
				StringFilterPair[] dimensionValuePairs = budgetNumber.DimensionSet.DimensionSetValues
					.Select(dsv => dsv.DimensionValue)
					.Select(dv => new StringFilterPair(dv.Dimension.Name, dv.Value))
					.ToArray();

				var entry = new BudgetEntry() {
					DeltaAmount = budgetNumber.DeltaAmount,
					Contributor = contributors,
					Approver = approvers,
					Approved = budgetNumber.Approved,
					OperationDate = budgetNumber.Operation.Timestamp,
					PeriodStart = budgetNumber.Period.StartDate,
					PeriodEnd = budgetNumber.Period.EndDate,
					Assignment = budgetNumber.Assignment.Name,
					DimensionValues = dimensionValuePairs,
				};

				entries.Add(entry);
			}

			return entries.ToArray();
		}

		/// <summary>
		/// Turns each value id set into dimension set ids, then keeps budget numbers of the query's
		/// budget whose period and dimension set are both in the matched sets.
		/// </summary>
		private IEnumerable<BudgetNumber> GetBudgetNumbers(BudgetQuery query) {
			HashSet<Int64> matchingDimensionSetIds = new HashSet<Int64>();

			foreach (var dimensionValueIds in query.DimensionValueIdSets) {
				if (query.MatchExact) {
					DimensionSet dimensionSet;
					if (!TryFindDimensionSet(dimensionValueIds, out dimensionSet)) {
						// In exact mode one id set with no stored dimension set makes the whole
						// result empty.
						return Enumerable.Empty<BudgetNumber>();
					}
					matchingDimensionSetIds = new HashSet<Int64>() { dimensionSet.Id };
				} else {
					// Starts from the dimension set id of every DimensionSetValue and intersects
					// once per value id, leaving only sets that hold every value; for ids [4,7] a
					// set holding 4, 7 and 9 stays, one holding only 4 drops out.
					var matchesForSet = DataProvider.DimensionSetValues.Select(dsv => dsv.DimensionSetId);
					foreach (var dimensionValueId in dimensionValueIds) {
						var dimensionValueId1 = dimensionValueId;
						var hasDimensionValue = DataProvider.DimensionSetValues.Where(dsv =>
							dsv.DimensionValueId == dimensionValueId1);
						matchesForSet = matchesForSet.Intersect(hasDimensionValue.Select(dsv => dsv.DimensionSetId));
					}

					// Matches from all id sets are gathered together, so a number matches if its
					// dimension set fits any one combination.
					matchingDimensionSetIds.AddRange(matchesForSet);
				}
			}

			var matchingPeriodIds = new HashSet<Int64>(query.PeriodIds);
			IEnumerable<BudgetNumber> budgetNumbers = DataProvider.BudgetNumbers
				.Where(bn => bn.Assignment.Form.BudgetId == query.BudgetId &&
					matchingPeriodIds.Contains(bn.PeriodId) &&
					matchingDimensionSetIds.Contains(bn.DimensionSetId));

			if (UserId != null) {
				// Keeps numbers whose assignment lists the user as approver or contributor, or
				// whose budget the user owns.
				budgetNumbers = FilterBudgetNumbersForUser(budgetNumbers, (Int64)UserId);
			}

			if (!query.IncludeUnapproved) {
				budgetNumbers = budgetNumbers.Where(bn => bn.Approved);
			}

			return budgetNumbers;
		}

		/// <summary>
		/// GetDimensionSet may build a new dimension set in memory when none is stored; a staged
		/// number is matched on assignment and period within that set, and a new one is built when
		/// none is found.
		/// </summary>
		public BudgetFormStagingNumber GetStagedNumber(StagedEntry stagedEntry) {
			var dimensionValueIds = stagedEntry.GetAbsoluteDimensionSetIds();
			DimensionSet dimensionSet = GetDimensionSet(dimensionValueIds);

			// Find existing staged number
			BudgetFormStagingNumber number = dimensionSet.StagingNumbers
				.FirstOrDefault(sn => sn.AssignmentId == stagedEntry.AssignmentId && sn.PeriodId == stagedEntry.PeriodId);

			if (number == null) {
				number = new BudgetFormStagingNumber {
					AssignmentId = stagedEntry.AssignmentId,
					PeriodId = stagedEntry.PeriodId,
					DimensionSet = dimensionSet,
				};
			}

			// Set on found and new numbers alike.
			number.ChangedLastBatch = true;

			return number;
		}

		/// <summary>
		/// A new set needs every value id to exist and each value to come from a different
		/// dimension; ids 5 and 9 from the same dimension raise InvalidDimensionSetFault.
		/// </summary>
		private DimensionSet GetDimensionSet(Int64[] dimensionValueIds) {
			DimensionSet dimensionSet;
			if (TryFindDimensionSet(dimensionValueIds, out dimensionSet)) {
				return dimensionSet;
			}

			List<Int64> dimensionIds = new List<Int64>();
			dimensionSet = new DimensionSet();
			foreach (var dimensionValueId in dimensionValueIds) {
				var dimensionValueId1 = dimensionValueId;
				DimensionValue dimensionValue = DataProvider.DimensionValues
					.FirstOrDefault(dv => dv.Id == dimensionValueId1);

				if (dimensionValue == null || dimensionIds.Contains(dimensionValue.DimensionId)) {
					throw new FaultException<InvalidDimensionSetFault>(new InvalidDimensionSetFault());
				}

				dimensionSet.DimensionSetValues.Add(new DimensionSetValue() { DimensionValue = dimensionValue });
				dimensionIds.Add(dimensionValue.DimensionId);
			}

			// TryFindDimensionSet has just missed the cache for these ids, so this Add does not
			// meet a duplicate key.
			DimensionSetCache.Add(dimensionValueIds, dimensionSet);

			return dimensionSet;
		}

		/// <summary>
		/// Values are grouped by filter field, each group is the ids of the values matching that
		/// filter, and the groups are passed to GetCombinations, each combination becoming one id
		/// array.
		/// </summary>
		private IEnumerable<Int64[]> GetDimensionValueIdSets(BudgetEntity budget,
			StringFilterPair[] dimensionFilters) {
			var valueIdSetById = new Dictionary<String, IEnumerable<Int64>>();
			foreach (var filter in dimensionFilters) {
				// GP budgets match dimension names through JetTags.AreEqual with the "Segment{0}"
				// pattern, others compare the dimension code ignoring case.
				bool isGpDataSource = (budget.GetBudgetType() == BudgetType.GP);
				var values = GetDimensionValues(filter.Field, filter.Value, budget.Id, isGpDataSource)
					.Select(dv => dv.Id);

				if (valueIdSetById.ContainsKey(filter.Field)) {
					// Merge filters of the same dimension.
					valueIdSetById[filter.Field] = valueIdSetById[filter.Field].Intersect(values);
				} else {
					valueIdSetById.Add(filter.Field, values);
				}
			}

			return valueIdSetById.Values.GetCombinations().Select(set => set.ToArray());
		}

		// Caches dimension sets because they do not get cleared automatically when the data context does.
		private bool TryFindDimensionSet(Int64[] dimensionValueIds, out DimensionSet dimensionSet) {
			if (DimensionSetCache.TryGetValue(dimensionValueIds, out dimensionSet)) {
				return true;
			}

			// A stored set matches when it has exactly as many values as there are ids and every
			// one of its values is among the ids, so [4,7] matches a set of {7,4} but not {4,7,9}.
			Int64 dimensionSetSize = dimensionValueIds.Length;
			dimensionSet = DataProvider.DimensionSets
			.FirstOrDefault(ds => ds.DimensionSetValues.Select(dsv => dsv.DimensionValue).Count() == dimensionSetSize &&
				ds.DimensionSetValues.Select(dsv => dsv.DimensionValue)
					.All(dsv => dimensionValueIds.Contains(dsv.Id)));

			if (dimensionSet != null && !DimensionSetCache.ContainsKey(dimensionValueIds)) {
				// Add to cache so we don't have to query for it next time.
				DimensionSetCache.Add(dimensionValueIds, dimensionSet);
			}

			return dimensionSet != null;
		}

		/// <summary>
		/// Raises DimensionNotFoundFault naming the dimension when the budget has no dimension that
		/// matches the name.
		/// </summary>
		private IEnumerable<DimensionValue> GetDimensionValues(String dimensionName, String dimensionFilter, Int64 budgetId, bool isGpDataSource) {
			var dimension = DataProvider.Dimensions
				.Where(d => d.BudgetId == budgetId).AsEnumerable()
				.FirstOrDefault(d => isGpDataSource
									 ? GartaDexResources.JetTags.AreEqual(dimensionName, "Segment{0}", d.Name)
									 : d.Code.Equals(dimensionName, StringComparison.OrdinalIgnoreCase));

			if (dimension == null) {
				throw new FaultException<DimensionNotFoundFault>(new DimensionNotFoundFault(dimensionName));
			}

			// Maps the code of each value with a non-blank Totaling to that Totaling text for
			// BudgetQueryFilter; ToDictionary throws if two such values share a code.
			var totalingDimensionValueCodes = dimension.DimensionValues
				.Where(dv => !String.IsNullOrWhiteSpace(dv.Totaling))
				.ToDictionary(dv => dv.Code, dv => dv.Totaling);

			var totalingFilter = new BudgetQueryFilter(dimensionFilter, totalingDimensionValueCodes);

			// Values of the dimension are loaded and each code is tested in memory by the filter.
			return DataProvider.DimensionValues.Where(dv => dv.DimensionId == dimension.Id).AsEnumerable().Where(dv => totalingFilter.Matches(dv.Code));
		}

		private IEnumerable<BudgetNumber> FilterBudgetNumbersForUser(IEnumerable<BudgetNumber> budgetNumbers,
			Int64 userId) {
			return budgetNumbers.Where(bn =>
				bn.Assignment.Approvers.Select(a => a.Id).Contains(userId) ||
				bn.Assignment.Contributors.Select(c => c.Id).Contains(userId) ||
				bn.Assignment.Form.Budget.OwnerId == userId);
		}

		/// <summary>
		/// A period counts when its start date lies within startDate to endDate inclusive; its end
		/// date is not checked.
		/// </summary>
		private bool TryGetBudgetPeriodIds(long budgetId, DateTime startDate, DateTime endDate,
			out IEnumerable<long> periodIds) {
			periodIds = DataProvider.BudgetPeriods
				.Where(p => p.BudgetId == budgetId && p.StartDate >= startDate && p.StartDate <= endDate)
				.Select(p => p.Id)
				.AsEnumerable();

			// Any runs the query to see whether at least one period matched; the deferred sequence
			// runs again when GetBudgetNumbers builds its HashSet from it.
			return periodIds.Any();
		}

		// equality of dimensionValueIds is set equality - order doesn't matter
		private class DimensionValueIdSetEqualityComparer : IEqualityComparer<Int64[]> {
			public bool Equals(Int64[] x, Int64[] y) {
				// SetEquals is O(n) for these HashSets
				return new HashSet<Int64>(x).SetEquals(y);
			}

			/// <summary>
			/// Sorting first makes the hash independent of order: [5,2] and [2,5] both sort to
			/// [2,5] and give (0*17+2)*17+5 = 39; the sort reorders the key array itself.
			/// </summary>
			public int GetHashCode(Int64[] obj) {
				Array.Sort(obj);
				Int32 hashCode = 0;
				for (Int32 i = 0; i < obj.Length; ++i) {
					hashCode = hashCode * 17 + (Int32)obj[i];
				}
				return hashCode;
			}
		}

		/// <summary>
		/// Compares HashSet keys by contents through SetEquals.
		/// </summary>
		private class DimensionValueIdSetEqualityComparer2 : IEqualityComparer<HashSet<Int64>> {
			public bool Equals(HashSet<Int64> x, HashSet<Int64> y) {
				// SetEquals is O(n) for these HashSets
				return x.SetEquals(y);
			}

			public int GetHashCode(HashSet<Int64> obj) {
				return obj.GetHashCode();
			}
		}
	}
}
