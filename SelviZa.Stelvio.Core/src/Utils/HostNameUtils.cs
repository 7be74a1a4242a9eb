namespace SelviZa.Stelvio.Core.Utils
{
    /// <summary>
    /// Host names of the connector's services.
    /// </summary>
    public static class HostNameUtils
    {
        /// <summary>
        /// The "{service}" placeholder in a configured host stands for the service's own host
        /// label; for example "{service}.example.net" with DataAccess gives "dataaccess.example.net".
        /// A host without the placeholder serves every service and is returned as given.
        /// </summary>
        public static string ExpandHostName(string host, HostServiceType serviceType)
        {
            return host?.Replace("{service}", serviceType.ToString().ToLowerInvariant());
        }
    }
}
