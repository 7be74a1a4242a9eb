namespace SelviZa.Stelvio.Common.Services
{
    /// <summary>
    /// Interface to be used by any CloudConnector service
    /// </summary>
    public interface ICloudConnectorService
    {
        /// <summary>
        /// Gets the name of the service
        /// </summary>
        string ServiceName { get; }
    }
}
