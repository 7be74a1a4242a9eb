namespace BelviDor.Shared.Client
{
    /// <summary>
    /// Decides whether a service error is dealt with by the caller.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Return true to swallow the error. False makes the client throw BelviDorServiceException.
        /// </summary>
        bool HandleError(BelviDorServiceError error);
    }
}
