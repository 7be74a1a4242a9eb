using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    /// <summary>
    /// Not ThreadStatic, so one instance is shared by all threads and changes on one thread are
    /// seen by all.
    /// </summary>
    internal class WarehouseClientDataSourceContext : ClientDataSourceContextBase, IWarehouseDataSourceContext, IDataSourceContext
    {
        /// <summary>
        /// Plain static field; concurrent first access can create more than one instance before one
        /// is kept.
        /// </summary>
        private static WarehouseClientDataSourceContext myCurrent;

        public static WarehouseClientDataSourceContext Current => myCurrent ?? (myCurrent = new WarehouseClientDataSourceContext());

        /// <summary>
        /// Get or set whether column names should be friendly names
        /// instead of the database object names.
        /// </summary>
        public bool FriendlyNames { get; set; }

        /// <summary>
        /// Get or set the name of the friendly names group to use, only applicable when FriendlyNames is true.
        /// </summary>
        public string FriendlyGroupName { get; set; }

        public SchemaObjectDisplayFormat FriendlyNameDisplayFormat { get; set; }

        public bool ShowBinaryFieldsInDrilldown { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        private WarehouseClientDataSourceContext()
        {
        }
    }
}
