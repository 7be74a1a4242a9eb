namespace SelviZa.Stelvio.Common.Services
{
    /// <summary>
    /// These names are meant as keys for file system registrations, separating shared storage from
    /// tenant storage.
    /// </summary>
    public static class FileSystems
    {
        /// <summary>
        ///     Shared repository
        /// </summary>
        public const string SHARED = "SHARED";

        /// <summary>
        ///     Tenant repository
        /// </summary>
        public const string TENANT = "TENANT";
    }
}
