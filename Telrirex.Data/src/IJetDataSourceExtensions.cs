/*
 * Adds data-source operations for summing one query across several companies, resolving a company
 * filter into company names, and keeping the data source's favourite-table entries in step with
 * the favourite flags on tables and fields. A favourite entry is keyed by table name. It records
 * whether the table itself is a favourite and lists its favourite field names, and it is kept
 * while either of these is present.
 */
using Telrirex.Data.Shared;
using GartaDex;
using System;
using System.Linq;

namespace Telrirex.Data
{
    internal static class IJetDataSourceExtensions
    {
        /// <summary>
        /// Applies only when the source supports companies and the query is a Sum. Otherwise it
        /// returns false with result left at 0.
        /// </summary>
        public static Boolean TryExecuteMultiCompanySumQuery(this IJetDataSource dataSource, String companyFilter, QueryInfo queryInfo, out object result)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            JetLogger.Instance.Log(() => "Data Source: " + dataSource.Info.Name + " Company Filter: " + companyFilter);
            // Set before the queryInfo null check, so result holds 0 on every path that returns
            // false.
            result = 0;
            if (queryInfo == null)
            {
                throw new ArgumentNullException("queryInfo");
            }

            if (dataSource.Info.SupportsCompanies && queryInfo.QueryType == QueryTypes.Sum)
            {
                // When the filter resolves to no companies, the method returns false with result
                // still 0.
                String[] companies = dataSource.SafeGetCompanies(companyFilter);
                if (companies.Length > 0)
                {
                    JetLogger.Instance.Log(() => "Executing for " + companies[0]);
                    dataSource.OpenCompany(companies[0]);
                    // Each company's run executes its own clone of queryInfo, never queryInfo
                    // itself.
                    QueryInfo query = (QueryInfo)queryInfo.Clone();
                    dynamic firstResult = dataSource.ExecuteQuery(query);
                    for (Int32 i = 1; i < companies.Length; i++)
                    {
                        JetLogger.Instance.Log(() => "Executing for " + companies[i]);
                        query = (QueryInfo)queryInfo.Clone();
                        dataSource.OpenCompany(companies[i]);
                        dynamic nextResult = dataSource.ExecuteQuery(query);
                        // Results are added dynamically. For example, companies A and B returning
                        // 10 and 5 give 15. The last company opened stays open after return.
                        firstResult += nextResult;
                    }

                    result = firstResult;
                    return true;
                }                
            }

            return false;
        }

        /// <summary>
        /// An empty filter gives just the default company. An exact name match gives that one name,
        /// compared case-sensitively only when the source says companies are case-sensitive.
        /// Anything else is passed to GetCompanies(companyFilter).
        /// </summary>
        public static String[] SafeGetCompanies(this IJetDataSource dataSource, String companyFilter)
        {
            JetLogger.Instance.Log();
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            if (String.IsNullOrEmpty(companyFilter))
            {
                return new[] { dataSource.Info.DefaultCompany.Value };
            }

            String matchedCompany = Array.Find(dataSource.GetCompanies(), c => dataSource.Info.IsCompanyCaseSensitive ? c == companyFilter : c.IsEquivalentTo(companyFilter));
            if (matchedCompany == null)
            {
                return dataSource.GetCompanies(companyFilter);
            }

            return new[] { matchedCompany };
        }

        /// <summary>
        /// A table marked favourite gets an entry, or has its existing entry's flag set. When
        /// unmarked, an entry that still lists favourite fields is kept with its flag cleared;
        /// otherwise it is removed.
        /// </summary>
        public static void UpdateTableIsFavorite(this IJetDataSource dataSource, TableInfo table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            FavoriteTable favoriteTable = dataSource.Info.FavoriteTables.FirstOrDefault(f => f.Id == table.Name);
            if (table.IsFavorite)
            {
                if (favoriteTable == null)
                {
                    favoriteTable = new FavoriteTable(table.Name) { IsFavorite = true };
                    dataSource.Info.FavoriteTables.Add(favoriteTable);
                }
                else
                {
                    favoriteTable.IsFavorite = table.IsFavorite;
                }
            }
            else
            {
                if (favoriteTable != null)
                {
                    if (favoriteTable.Fields.Count > 0)
                    {
                        favoriteTable.IsFavorite = false;
                    }
                    else
                    {
                        dataSource.Info.FavoriteTables.Remove(favoriteTable);
                    }
                }
            }
        }

        /// <summary>
        /// Adding a favourite field never sets the table's own flag. A new entry created here
        /// starts from FavoriteTable's constructor defaults.
        /// </summary>
        public static void UpdateFieldIsFavorite(this IJetDataSource dataSource, TableInfo parentTable, FieldInfo field)
        {
            if (parentTable == null)
            {
                throw new ArgumentNullException("parentTable");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            FavoriteTable favoriteTable = dataSource.Info.FavoriteTables.FirstOrDefault(f => f.Id == parentTable.Name);
            if (field.IsFavorite)
            {
                if (favoriteTable != null && favoriteTable.IsFavorite)
                {
                    if (!favoriteTable.Fields.Contains(field.Name))
                    {
                        favoriteTable.Fields.Add(field.Name);
                    }
                }
                else
                {
                    // An entry that exists but is not a favourite is reused here,
                    // and the field is added only once.
                    if (favoriteTable == null)
                    {
                        favoriteTable = new FavoriteTable(parentTable.Name);
                        dataSource.Info.FavoriteTables.Add(favoriteTable);
                    }

                    if (!favoriteTable.Fields.Contains(field.Name))
                    {
                        favoriteTable.Fields.Add(field.Name);
                    }
                }
            }
            else
            {
                if (favoriteTable != null)
                {
                    favoriteTable.Fields.Remove(field.Name);
                    // An entry left with no fields is dropped unless its table is marked
                    // favourite.
                    if (favoriteTable.Fields.Count == 0 && !favoriteTable.IsFavorite)
                    {
                        dataSource.Info.FavoriteTables.Remove(favoriteTable);
                    }
                }
            }
        }

        /// <summary>
        /// False when the table has no entry. An entry kept only for favourite fields also reports
        /// false here.
        /// </summary>
        public static Boolean IsFavorite(this IJetDataSource dataSource, TableInfo table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            FavoriteTable favoriteTable = dataSource.Info.FavoriteTables.FirstOrDefault(t => t.Id == table.Name);
            return favoriteTable == null ? false : favoriteTable.IsFavorite;
        }

        public static Boolean IsFavorite(this IJetDataSource dataSource, TableInfo table, FieldInfo field)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // Checks the field list regardless of whether the table itself is flagged favourite.
            return dataSource.Info.FavoriteTables.Contains(table.Name) && dataSource.Info.FavoriteTables[table.Name].Fields.Contains(field.Name);
        }
    }
}
