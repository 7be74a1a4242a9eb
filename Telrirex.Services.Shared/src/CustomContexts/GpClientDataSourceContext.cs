using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.CustomContexts
{
    /// <summary>
    /// Client-side GP settings sent with each call to the remote GP data service; one instance is
    /// shared by all threads, like the warehouse context.
    /// </summary>
    internal class GpClientDataSourceContext : ClientDataSourceContextBase, IGpDataSourceContext, IDataSourceContext
    {
        private static GpClientDataSourceContext myCurrent;

        public static GpClientDataSourceContext Current => myCurrent ?? (myCurrent = new GpClientDataSourceContext());

        public bool FriendlyNames { get; set; }

        public string FriendlyGroupName { get; set; }

        public SchemaObjectDisplayFormat FriendlyNameDisplayFormat { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        private GpClientDataSourceContext()
        {
        }
    }
}
