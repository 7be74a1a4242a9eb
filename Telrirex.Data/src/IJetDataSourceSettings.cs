/*
 * Enumerable data source descriptions with a default entry and lookup by name.
 */
using System.Collections.Generic;
using Telrirex.Data.Shared;

namespace Telrirex.Data
{
    internal interface IJetDataSourceSettings : IEnumerable<DataSourceInfo>
    {
        DataSourceInfo Default { get; }
        DataSourceInfo this[string name] { get; }
    }
}
