/*
 * Groups batch cells by where their query must run. Each added function is filed under its
 * normalized data source name, then its normalized company name, then its query type, with its
 * cell key and an integer index kept beside it. Callers add all functions first, then walk
 * DataSources, GetCompanies and GetQueryTypes down to each GetQueries bucket. The two outer levels
 * compare keys ignoring case under the current culture, so differently cased names share a bucket.
 * The getters do not normalize their arguments, so they expect keys taken from the level above.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Shared;
using Telrirex.Functions;

namespace Telrirex.BatchExecution
{
    internal class StaticCellFunctionDictionary
    {
        /// <summary>
        /// Nesting runs data source, then company, then query type, then entries in insertion
        /// order. It is created lazily through Queries.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>> myQueries;

        public IEnumerable<string> DataSources
        {
            get { return Queries.Keys; }
        }

        private Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>> Queries
        {
            get { return myQueries ?? (myQueries = new Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        private Func<string, string> NormalizeDataSourceName { get; }

        private Func<string, string, string> NormalizeCompanyName { get; }

        public StaticCellFunctionDictionary(Func<string, string> normalizeDataSourceName = null, Func<string, string, string> normalizeCompanyName = null)
        {
            // Without custom normalizers a null name is filed under the empty string, so functions
            // with no data source or company still land in a bucket.
            NormalizeDataSourceName = normalizeDataSourceName ?? ((name) => name ?? string.Empty);
            NormalizeCompanyName = normalizeCompanyName ?? ((dataSource, company) => company ?? string.Empty);
        }

        public void Add(CellKey cellKey, JetFunction function, int index)
        {
            if (cellKey == null)
            {
                throw new ArgumentNullException("cellKey");
            }
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            var dataSource = NormalizeDataSourceName(function.DataSourceName);
            // The company normalizer receives the already-normalized data source name, so company
            // rules can depend on which source the function targets.
            var company = NormalizeCompanyName(dataSource, function.CompanyName);

            if (!Queries.ContainsKey(dataSource))
            {
                Queries[dataSource] = new Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>(StringComparer.CurrentCultureIgnoreCase);
            }

            if (!Queries[dataSource].ContainsKey(company))
            {
                Queries[dataSource][company] = new Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>();
            }
            // The query-type level uses the default comparer for QueryTypes, unlike the
            // case-insensitive string levels above.
            if (!Queries[dataSource][company].ContainsKey(function.QueryInfo.QueryType))
            {
                Queries[dataSource][company][function.QueryInfo.QueryType] = new List<Tuple<CellKey, JetFunction, int>>();
            }
            // Entries are appended without a duplicate check, so adding the same cell twice yields
            // two entries.
            Queries[dataSource][company][function.QueryInfo.QueryType].Add(new Tuple<CellKey, JetFunction, int>(cellKey, function, index));
        }

        public IEnumerable<string> GetCompanies(string dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            // A data source that was never added makes the indexer throw KeyNotFoundException
            // rather than return an empty sequence; the same holds for unknown keys in the two
            // getters below.
            return Queries[dataSource].Keys;
        }

        public IEnumerable<QueryTypes> GetQueryTypes(string dataSource, string company)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            if (company == null)
            {
                throw new ArgumentNullException("company");
            }
            return Queries[dataSource][company].Keys;
        }

        public Tuple<CellKey, JetFunction, int>[] GetQueries(string dataSource, string company, QueryTypes queryType)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            if (company == null)
            {
                throw new ArgumentNullException("company");
            }
            // ToArray hands back a copy, so later Add calls do not change an array already
            // returned.
            return Queries[dataSource][company][queryType].ToArray();
        }
    }
}
