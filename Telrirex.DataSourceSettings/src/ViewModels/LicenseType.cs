namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// Specifies license check.
    /// </summary>
    internal enum LicenseType
    {
        /// <summary>
        /// Use default behavior.
        /// </summary>
        NotSet,

        /// <summary>
        /// License check mode is Licensed.
        /// </summary>
        Licensed = 1,

        /// <summary>
        /// License check mode is Expiring.
        /// </summary>
        Expiring = 2,

        /// <summary>
        /// License check mode is NotLicensed.
        /// </summary>
        NotLicensed = 3
    }
}
