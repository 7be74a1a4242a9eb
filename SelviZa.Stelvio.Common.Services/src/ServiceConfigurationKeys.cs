namespace SelviZa.Stelvio.Common.Services
{
    /// <summary>
    /// Configuration keys to be used for all service registrations
    /// </summary>
    public static class ServiceConfigurationKeys
    {
        /// <summary>
        /// Root configuration key for the service connection policy configuration
        /// </summary>
        public const string CONNECT_POLICY = "ConnectPolicy";
        
        /// <summary>
        /// Root configuration key for the Data Access configuration
        /// </summary>
        public const string DATA_ACCESS = "DataAccess";

        /// <summary>
        /// Root configuration key for the service connection policy execution configuration
        /// </summary>
        public const string EXECUTE_POLICY = "ExecutePolicy";

        /// <summary>
        /// Root configuration key for the service's working directory path
        /// </summary>
        public const string WORKING_DIR = "WorkingDirectory";
    }
}
