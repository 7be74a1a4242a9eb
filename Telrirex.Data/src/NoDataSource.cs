/*
 * Fills the data source role when none is configured. It meets the JetDataSource contract, but
 * every overridden member throws NoDataSourceException, so any attempt to connect, list companies,
 * query or prefetch fails with that one exception type. The factory returns it for
 * DataSourceType.NoDataSource ahead of its edition checks. The constructor only forwards the info
 * to the base with null as the second argument.
 */
using System.Collections.Generic;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data
{
	/// <summary>
	/// Represents a no data source.
	/// </summary>
	internal class NoDataSource : JetDataSource
	{
		#region Constructors

		/// <summary>
		/// Creates a new no data source.
		/// </summary>
		public NoDataSource(NoDataSourceInfo info)
			: base(info, null)
		{
		}

		#endregion Constructors

		#region Methods

		#region Remote implementations

		/// <summary>
		/// Opening fails at once, so callers must check for this type or catch
		/// NoDataSourceException rather than expect a connection.
		/// </summary>
		public override void Open()
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// Close throws as well, so cleanup code that calls Close on any source must handle this
		/// exception.
		/// </summary>
		public override void Close()
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// Both OpenCompany overloads throw, with or without a company name.
		/// </summary>
		public override void OpenCompany()
		{
			throw new NoDataSourceException();
		}

		public override void OpenCompany(string company)
		{
			throw new NoDataSourceException();
		}

		public override object ExecuteQuery(IQuery query)
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// The whole batch fails at once, and no per-query results are produced.
		/// </summary>
		public override object[] ExecuteQueries(IQuery[] queries)
		{
			throw new NoDataSourceException();
		}

		public override void CancelQuery()
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// Prefetching throws rather than being skipped, so a prefetch pass over this source stops
		/// with the exception.
		/// </summary>
		public override void PrefetchQuery(IQuery query, string company)
		{
			throw new NoDataSourceException();
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Company loading throws whatever the filter is, including null or empty.
		/// </summary>
		protected override string[] LoadCompanies(string companyFilter)
		{
			throw new NoDataSourceException();
		}

		protected override int QueryCount(ITableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override double QuerySum(IListQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object[] QueryValues(ILimitableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object[] QueryRecords(ILimitableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object QueryValue(IIndexableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object QueryRecord(IIndexableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
		{
			throw new NoDataSourceException();
		}

		#endregion Protected methods
		
		#region Abstract implementations

		/// <summary>
		/// These helpers throw before any argument is read, so a null table or field never gets as
		/// far as a null dereference here.
		/// </summary>
		protected override object[,] QueryLookup(ILimitableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override void AddLookupFields(TableInfo table, FieldCollection fields, bool orderFields)
		{
			throw new NoDataSourceException();
		}

		protected override void ConvertQueryFilters(QueryFilterCollection queryFilters, StringFilterCollection stringFilters)
		{
			throw new NoDataSourceException();
		}

		protected override FieldInfo FindField(TableInfo table, string fieldId, bool allowBinary)
		{
			throw new NoDataSourceException();
		}

		protected override TableInfo FindTable(string tableId)
		{
			throw new NoDataSourceException();
		}

		protected override object GetFieldValue(RecordKey key, string field, StringFilterCollection flowFilters)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsArrayFilterValidForPrefetching(FieldInfo field, string[] values)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsFieldValidForPrefetching(FieldInfo field)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsFilterValidForPrefetching(FieldInfo field, string value)
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// Like the other out-parameter members, this throws before assigning removeFilter. C#
		/// allows this because the method never returns normally.
		/// </summary>
		protected override bool IsFlowFieldFilterValidForPrefetching(FieldInfo field, FieldInfo filterField, string value, out bool removeFilter)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsLookupField(FieldInfo field)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsSortFieldValidForPrefetching(FieldInfo sortField)
		{
			throw new NoDataSourceException();
		}

		protected override bool IsTableValidForPrefetching(TableInfo table)
		{
			throw new NoDataSourceException();
		}

		protected override T[,] LookupToArray<T>(IList<T[]> lookupRows, int fieldCount)
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// A progress report against this source raises NoDataSourceException instead of being
		/// passed on.
		/// </summary>
		protected override void OnQueryProgressReported(QueryProgressReportedEventArgs e)
		{
			throw new NoDataSourceException();
		}

		protected override string QueryCaption(IListQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override int QueryCountUnique(ILimitableQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override object QueryCubeValue(IListQuery query)
		{
			throw new NoDataSourceException();
		}

		protected override string QueryString(IQuery query)
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// The Try-pattern members here throw instead of returning false, so a caller that treats
		/// false as the failure path still sees an exception.
		/// </summary>
		protected override bool TryCompareLiteralFilters(TableInfo table, FieldInfo field, string filter1, string filter2, bool filter1Quoted, bool filter2Quoted, out int result)
		{
			throw new NoDataSourceException();
		}

		protected override bool TryConvertQueryForPrefetching(IQuery query, out IQuery convertedQuery)
		{
			throw new NoDataSourceException();
		}

		/// <summary>
		/// The connection check fails the same way as every other member, so any path that verifies
		/// the connection first gets NoDataSourceException.
		/// </summary>
		protected override void VerifyConnectionOpen()
		{
			throw new NoDataSourceException();
		}

		#endregion Abstract implementations

		#endregion Methods
	}
}
