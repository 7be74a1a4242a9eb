/*
 * Builds SQL for GL value lookups: either an account name or a category name. Build picks the
 * queries from Info.What and throws for any other kind. Each query first checks that no
 * incompatible filters were given. A drilldown query selects every column. Otherwise it selects
 * the single description value, wrapped in SELECT IsNULL((...),'') so a lookup that matches no row
 * returns an empty string instead of NULL.
 */
using System;
using System.Collections.Generic;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Extends the <see cref="GpGLSqlQuery"/> class to generate GP specific metadata.
    /// </summary>
    internal class GpGLValueQuery : GpGLSqlQuery
    {
        public GpGLValueQuery(GpDataSourceSchema schema, GpGLInfo info, ExecuteSubQueryDelegate executeSubQuery)
            : base(schema, info, executeSubQuery)
        {
        }

        #region Build Methods ...

        protected override AdoQueryStringInfo[] Build()
        {
            List<AdoQueryStringInfo> queries = new List<AdoQueryStringInfo>();

            if (Info.What == GpGLWhats.Name)
            {
                // Both queries have the same SQL text; only the table name attached to each
                // AdoQueryStringInfo differs.
                queries.Add(BuildAccountNameQuery(AccountMasterTable.Name));
                queries.Add(BuildAccountNameQuery(AccountIndexMasterTable.Name));
            }
            else if (Info.What == GpGLWhats.CategoryName)
            {
                queries.Add(BuildCategoryNameQuery());
            }
            else
            {
                throw new InvalidOperationException(String.Format("GP GL Value queries cannot be created for a what type of '{0}'.", Info.What));
            }
            return queries.ToArray();
        }

        private AdoQueryStringInfo BuildCategoryNameQuery()
        {
            ValidateCategoryNameQuery();
            List<FieldInfo> fields = new List<FieldInfo>(new FieldInfo[] { CategoryDescriptionField });
            // A non-drilldown query selects only the category description.
            string select = IsDrilldown ? "SELECT *" : SqlQuery.BuildSelect(QueryTypes.Drilldown, Schema, CategoryMasterTable, fields, 1, false, false);
            string from = SqlQuery.BuildFrom(Schema, CategoryMasterTable, false);
            string where = BuildCategoryNameWhere();
            SortFieldCollection orderFields = new SortFieldCollection() { { AccountCategoryField.Name, SortTypes.Ascending } };
            string orderby = SqlQuery.BuildOrderBy(Schema, CategoryMasterTable, fields, orderFields, false);
            string queryString = SqlQuery.BuildQuery(select, from, where, orderby);
            // When no row matches, the inner query yields NULL, and IsNULL turns that into ''.
            if (!IsDrilldown)
                queryString = string.Format("SELECT IsNULL(({0}),'')", queryString);
            return new AdoQueryStringInfo(queryString, CategoryMasterTable.Name);
        }

        /// <summary>
        /// A category name lookup accepts only a category filter; segment, account, budget or
        /// period arguments throw.
        /// </summary>
        private void ValidateCategoryNameQuery()
        {
            if (SegmentsFiltered())
            {
                throw new InvalidOperationException(String.Format("Segment filters cannot be specified with a What argument of '{0}'.", Info.What));
            }
            if (!String.IsNullOrEmpty(Info.AccountFilter))
            {
                throw new InvalidOperationException(String.Format("An account filter cannot be specified with a What argument of '{0}'.", Info.What));
            }
            if (!String.IsNullOrEmpty(Info.BudgetFilter))
            {
                throw new InvalidOperationException(String.Format("A budget filter cannot be specified with a What argument of '{0}'.", Info.What));
            }
            if (Info.EndPeriod != null || Info.StartPeriod != null)
            {
                throw new InvalidOperationException(String.Format("Start and end periods cannot be specified with a What argument of '{0}'.", Info.What));
            }
        }

        /// <summary>
        /// An account name lookup allows account and segment filters but rejects budget, period and
        /// category arguments.
        /// </summary>
        private void ValidateAccountNameQuery()
        {
            if (!String.IsNullOrEmpty(Info.BudgetFilter))
            {
                throw new InvalidOperationException(String.Format("A budget filter cannot be specified with a What argument of '{0}'.", Info.What));
            }
            if (Info.EndPeriod != null || Info.StartPeriod != null)
            {
                throw new InvalidOperationException(String.Format("Start and end periods cannot be specified with a What argument of '{0}'.", Info.What));
            }
            if (!String.IsNullOrEmpty(Info.CategoryFilter))
            {
                throw new InvalidOperationException(String.Format("A category filter cannot be specified with a What argument of '{0}'.", Info.What));
            }
        }

        private AdoQueryStringInfo BuildAccountNameQuery(string tableName)
        {
            ValidateAccountNameQuery();
            // The description comes from the account master, joined to the index master on the
            // account index field.
            string fields = Schema.FormatField(AccountMasterTable, AccountDescriptionField);
            string select = IsDrilldown ? "SELECT *" : BuildSelect(QueryTypes.Drilldown, Schema, AccountMasterTable, fields, 1, false, false);
            string from = BuildJoin(AccountMasterTable, AccountIndexMasterTable, AccountIndexField, AccountIndexField);
            string where = BuildAccountNameWhere();
            // Results are ordered by the account number from the index master table.
            string orderby = String.Format("ORDER BY {0}", Schema.FormatField(AccountIndexMasterTable, AccountNumberField));
            string queryString = SqlQuery.BuildQuery(select, from, where, orderby);
            if (!IsDrilldown)
                queryString = string.Format("SELECT IsNULL(({0}),'')", queryString);
            return new AdoQueryStringInfo(queryString, tableName);
        }

        #endregion

        #region Where Clause Methods ...

        private string BuildCategoryNameWhere()
        {
            // With no category filter, the WHERE clause is empty and every category qualifies.
            if (!String.IsNullOrEmpty(Info.CategoryFilter))
            {
                StringFilterCollection filters = new StringFilterCollection() { { AccountCategoryField.Name, Info.CategoryFilter } };
                return SqlQuery.BuildWhere(Schema, CategoryMasterTable, filters, null, null, null);
            }

            return String.Empty;
        }

        private string BuildAccountNameWhere()
        {
            StringFilterCollection filters = new StringFilterCollection();
            
            // An account filter on ACTNUMST takes priority; segment filters are used only when no
            // account filter is given, and never together with it.
            if (!String.IsNullOrEmpty(Info.AccountFilter))
            {
                filters.Add("ACTNUMST", Info.AccountFilter);
            }
            else if (SegmentsFiltered())
            {
                AddSegmentFilters(filters);
            }

            string where = WhereTerm.Build(AccountIndexMasterTable, filters, null, FieldFormats.Qualified);
            // An empty term gives no WHERE keyword at all, rather than a bare "WHERE".
            return String.IsNullOrEmpty(where) ? String.Empty : String.Format("WHERE {0}", where);
        }

        #endregion
    }
}
