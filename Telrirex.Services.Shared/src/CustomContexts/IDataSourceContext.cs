/*
 * Read-only settings contracts for data source connections: a shared base supplies the source
 * name, default company and two display switches, and three derived interfaces add connection
 * details for each kind of source. Each derived interface declares its own UserId, Password and
 * Domain instead of inheriting them. A class implementing two of these interfaces therefore
 * satisfies both with one property unless it implements them explicitly.
 */
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    interface IDataSourceContext
    {
        string DataSourceName { get; }
        string DefaultCompany { get; }
        bool DisplayRecordCount { get; }
        bool DisplayEmptyTables { get; }
    }

    interface INavDataSourceContext : IDataSourceContext
    {
        int LCID { get; }
        int DropFormat { get; }
        int UserRoleType { get; }
        string NavUserId { get; }
        string NavPassword { get; }
        int DrilldownType { get; }
        string Domain { get; }
        string UserId { get; }
        string Password { get; }
    }

    interface IGpDataSourceContext : IDataSourceContext
    {
        bool FriendlyNames { get; }
        string FriendlyGroupName { get; }
        SchemaObjectDisplayFormat FriendlyNameDisplayFormat { get; }
        string UserId { get; }
        string Password { get; }
        string Domain { get; }
    }

    interface IWarehouseDataSourceContext : IDataSourceContext
    {
        bool FriendlyNames { get; }
        string FriendlyGroupName { get; }
        SchemaObjectDisplayFormat FriendlyNameDisplayFormat { get; }
        bool ShowBinaryFieldsInDrilldown { get; }
        string UserId { get; }
        string Password { get; }
        string Domain { get; }
    }
}
