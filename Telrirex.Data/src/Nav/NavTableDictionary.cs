/*
 * Keeps NavTableInfo entries searchable both by number and by string id. String lookups first try
 * the base class's name lookup, which ignores case under the current culture. If that fails, they
 * parse the id's leading space-separated token as a table number. Adding a table goes through
 * AddEntry, which hands the number index a factory that also registers the table with the base and
 * drops the cached sorted list. Enumeration and Count follow the number index.
 */
namespace Telrirex.Data.Nav
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;

    using GartaDex;

    [DataContract]
    [KnownType(typeof(NavTableInfo))]
    [Obfuscation(Exclude = true)]
    class NavTableDictionary : TableDictionary
    {
        #region Constructors and Destructors

        /// <summary>
        /// Table ids are matched case-insensitively under the current culture, so "customer" and
        /// "Customer" name the same table.
        /// </summary>
        public NavTableDictionary(IEnumerable<TableInfo> tables)
            : base(tables, StringComparer.CurrentCultureIgnoreCase)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Unlike TryGetSchemaObject(int), a missing number throws InvalidTableException carrying
        /// the number as text.
        /// </summary>
        public NavTableInfo this[int number]
        {
            get
            {
                if (this.TableNumberDictionary.TryGetValue(number, out var table))
                {
                    return table;
                }

                throw new InvalidTableException(number.ToString());
            }
        }

        /// <summary>
        /// Calls base.TryGetSchemaObject rather than this class's override, because the override
        /// reads this indexer and would recurse. Example: "18 Customer" is not a known name, so the
        /// leading "18" is parsed and this[18] is returned. A null id skips both lookups and
        /// throws.
        /// </summary>
        public override TableInfo this[string tableId]
        {
            get
            {
                if (tableId != null)
                {
                    if (base.TryGetSchemaObject(tableId, out TableInfo table))
                    {
                        return (NavTableInfo)table;
                    }

                    if (this.TryParseTableNumber(tableId, out int number))
                    {
                        return this[number];
                    }
                }

                throw new InvalidTableException(tableId);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Counts tables by number, not the base's name entries.
        /// </summary>
        public override int Count => this.TableNumberDictionary.Count;

        /// <summary>
        /// Check if the number is exists
        /// </summary>
        public virtual bool Contains(int number)
        {
            return this.TableNumberDictionary.ContainsKey(number);
        }

        public bool Contains(NavTableInfo table)
        {
            return this.TableNumberDictionary.ContainsValue(table);
        }

        public virtual bool TryGetSchemaObject(int number, out NavTableInfo table)
        {
            return this.TableNumberDictionary.TryGetValue(number, out table);
        }

        /// <summary>
        /// Dispatches to the TableInfo overload below, so numeric ids such as "18" resolve as well
        /// as names.
        /// </summary>
        public virtual bool TryGetSchemaObject(string tableId, out NavTableInfo table)
        {
            table = null;
            if (this.TryGetSchemaObject(tableId, out TableInfo obj))
            {
                table = (NavTableInfo)obj;
                return true;
            }

            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Empty or null ids are never found. When the name is not known, the leading table number
        /// is looked up if the id parses as one.
        /// </summary>
        public override bool Contains(string tableId)
        {
            if (!string.IsNullOrEmpty(tableId))
            {
                if (!base.Contains(tableId))
                {
                    // Example: "18" is not a name, parses to 18, and is found if table 18 was
                    // added.
                    return this.TryParseTableNumber(tableId, out var num) && this.Contains(num);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checking Contains first keeps unknown ids from reaching the indexer, which would throw;
        /// on success the indexer repeats the lookup.
        /// </summary>
        public override bool TryGetSchemaObject(string tableId, out TableInfo table)
        {
            table = null;
            if (this.Contains(tableId))
            {
                table = this[tableId];
                return true;
            }

            return false;
        }

        public override IEnumerator<TableInfo> GetEnumerator()
        {
            // When the number index and the base's SortedDictionary differ in size, the number
            // index's tables are enumerated in CompareTo order: caption, then name, then number.
            if (this.TableNumberDictionary.Count != this.SortedDictionary.Count)
            {
                // That list is built once and cached until another table is added.
                return this.SortedTables.GetEnumerator();
            }

            return base.GetEnumerator();
        }

        protected override void AddEntry(TableInfo table)
        {
            // The cast throws InvalidCastException for any TableInfo that is not a NavTableInfo.
            // Clearing mySortedTables inside the factory makes the next enumeration rebuild the
            // list with the new table.
            var navTable = (NavTableInfo)table;
            this.TableNumberDictionary.TryAdd(navTable.Number, () =>
            {
                base.AddEntry(navTable);
                this.mySortedTables = null;
                return navTable;
            }, null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access, so callers never see null.
        /// </summary>
        protected LargeDictionary<int, NavTableInfo> TableNumberDictionary
        {
            get
            {
                if (this.myTableNumberDictionary == null)
                {
                    this.myTableNumberDictionary = new LargeDictionary<int, NavTableInfo>();
                }

                return this.myTableNumberDictionary;
            }
        }

        private List<NavTableInfo> SortedTables
        {
            get
            {
                if (this.mySortedTables == null)
                {
                    this.mySortedTables = new List<NavTableInfo>(this.TableNumberDictionary.Values);
                    this.mySortedTables.Sort();
                }

                return this.mySortedTables;
            }
        }

        #endregion

        #region Methods

        private bool TryParseTableNumber(string tableId, out int number)
        {
            // Only the text before the first space is parsed: "18 Customer" gives 18, while " 18"
            // gives an empty token and fails.
            var tableIdSplit = tableId.Split(' ')[0];
            return int.TryParse(tableIdSplit, out number);
        }

        #endregion

        #region Fields

        [DataMember] private LargeDictionary<int, NavTableInfo> myTableNumberDictionary;

        [DataMember] private List<NavTableInfo> mySortedTables;

        #endregion
    }
}
