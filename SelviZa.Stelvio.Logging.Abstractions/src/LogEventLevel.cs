namespace SelviZa.Stelvio.Logging.Abstractions
{
    /// <summary>
    /// Defines the list of severity levels for logging.
    /// </summary>
    public enum LogEventLevel
    {
        /// <summary>
        /// Ordered least to most severe; reordering changes which levels count as below a minimum.
        /// </summary>
        Detailed,
        Information,
        Warning,
        Error
    }
}
