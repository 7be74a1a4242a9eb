/*
 * Groups Jet function calls found in cells by data source, then by company, then by query type.
 * Add files each (cell, function, index) triple in a three-level map, creating each level the
 * first time it is needed. DataSources, GetCompanies, GetQueryTypes and GetQueries read the same
 * levels from the top down. The getters look keys up exactly as given, without normalizing them,
 * so callers should pass keys taken from the level above.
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
        #region Fields

        /// <summary>
        /// The data source and company levels compare keys with CurrentCultureIgnoreCase, so "Main"
        /// and "MAIN" share one bucket. The query type level uses the default comparer.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>> myQueries;

        /// <summary>
        /// Returns the live key collection rather than a snapshot, so it reflects later Add calls.
        /// </summary>
        public IEnumerable<string> DataSources { get { return Queries.Keys; } }
        
        #endregion Fields

        #region Properties

        private Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>> Queries
        {
            get { return myQueries ?? (myQueries = new Dictionary<string, Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>>(StringComparer.CurrentCultureIgnoreCase)); }
        }

        private Func<string, string> NormalizeDataSourceName { get; }

        private Func<string, string, string> NormalizeCompanyName { get; }

        #endregion Properties

        #region Construction

        public StaticCellFunctionDictionary(Func<string, string> normalizeDataSourceName = null, Func<string, string, string> normalizeCompanyName = null)
        {
            // The default normalizers only turn null into an empty string, so a function without a
            // data source or company is still filed, under the empty key.
            NormalizeDataSourceName = normalizeDataSourceName ?? (name => name ?? string.Empty);
            NormalizeCompanyName = normalizeCompanyName ?? ((dataSource, company) => company ?? string.Empty);
        }

        #endregion Construction

        #region Methods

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

            string dsName = NormalizeDataSourceName(function.DataSourceName);
            // The company normalizer receives the already-normalized data source name, so it can
            // resolve companies per data source.
            string companyName = NormalizeCompanyName(dsName, function.CompanyName);

            if (!Queries.ContainsKey(dsName))
            {
                Queries[dsName] = new Dictionary<string, Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>>(StringComparer.CurrentCultureIgnoreCase);
            }

            if (!Queries[dsName].ContainsKey(companyName))
            {
                Queries[dsName][companyName] = new Dictionary<QueryTypes, List<Tuple<CellKey, JetFunction, int>>>();
            }

            if (!Queries[dsName][companyName].ContainsKey(function.QueryInfo.QueryType))
            {
                Queries[dsName][companyName][function.QueryInfo.QueryType] = new List<Tuple<CellKey, JetFunction, int>>();
            }

            // Entries are appended with no duplicate check. Adding the same cell twice gives two
            // entries in one list, kept in insertion order.
            Queries[dsName][companyName][function.QueryInfo.QueryType].Add(new Tuple<CellKey, JetFunction, int>(cellKey, function, index));
        }

        public IEnumerable<string> GetCompanies(string dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            // An unknown key makes the Dictionary indexer throw KeyNotFoundException, and the same
            // holds at each level in the getters below.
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

            // ToArray returns a copy, so later Add calls do not change an array already handed
            // out.
            return Queries[dataSource][company][queryType].ToArray();
        }
        
        #endregion Methods
    }
}
