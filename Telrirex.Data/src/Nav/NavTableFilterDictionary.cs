/*
 * Maps each table to its string filter collection. NavTableInfo equality uses only Number, so two
 * table objects with the same number share one entry. The indexer throws KeyNotFoundException for
 * an absent table; TryGetFilters returns false instead.
 */
using System.Collections.Generic;

namespace Telrirex.Data.Nav;

internal class NavTableFilterDictionary
{
    private Dictionary<NavTableInfo, NavStringFilterCollection> TableFilters { get; set; }
    
    public NavStringFilterCollection this[NavTableInfo table]
    {
        get { return TableFilters[table]; }
        set { TableFilters[table] = value; }
    }
    
    public bool TryGetFilters(NavTableInfo table, out NavStringFilterCollection filters)
    {
        return TableFilters.TryGetValue(table, out filters);
    }

    public NavTableFilterDictionary()
    {
        TableFilters = new Dictionary<NavTableInfo, NavStringFilterCollection>();
    }
}
