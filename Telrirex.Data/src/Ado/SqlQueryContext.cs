/*
 * Keeps a per-thread stack of query contexts. Creating a SqlQueryContext pushes it onto the stack,
 * and Dispose pops the top entry, so Current returns the innermost context still open on the
 * calling thread. Each context carries the schema, a field format that starts as Default, and
 * query-table and alias maps that are created lazily. Contexts must be disposed in reverse order
 * of creation, because Dispose pops whatever is on top, not itself.
 */
using System;
using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Data.Ado
{
    internal class SqlQueryContext : IDisposable
    {
        /// <summary>
        /// Each thread gets its own stack and the field starts null on every thread, which is why
        /// ScopeStack creates it on first access.
        /// </summary>
        [ThreadStatic]
        private static Stack<SqlQueryContext> myScopeStack;
        private Dictionary<string, QueryTable> myQueryTables;
        private LargeDictionary<string, string> myAliases;
        public static SqlQueryContext Current
        {
            get
            {
                return (ScopeStack == null || ScopeStack.Count == 0) ? null : ScopeStack.Peek();
            }
        }

        public Dictionary<string, QueryTable> QueryTables
        {
            get { return myQueryTables ?? (myQueryTables = new Dictionary<string, QueryTable>()); }
        }

        public LargeDictionary<string, string> Aliases
        {
            get { return myAliases ?? (myAliases = new LargeDictionary<string, string>()); }
        }

        public FieldFormats FieldFormat { get; set; }
        public AdoDataSourceSchema Schema { get; private set; }

        public static Stack<SqlQueryContext> ScopeStack
        {
            get { return myScopeStack ?? (myScopeStack = new Stack<SqlQueryContext>()); }
        }

        public SqlQueryContext(AdoDataSourceSchema schema)
        {
            Schema = schema;
            FieldFormat = FieldFormats.Default;
            ScopeStack.Push(this);
        }

        public void Dispose()
        {
            ScopeStack.Pop();
        }
    }
}
