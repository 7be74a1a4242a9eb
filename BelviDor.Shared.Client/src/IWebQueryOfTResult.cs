namespace BelviDor.Shared.Client
{
    /// <summary>
    /// A query whose response body is read as TResult.
    /// </summary>
    public interface IWebQuery<TResult> : IWebQuery
    {
    }
}
