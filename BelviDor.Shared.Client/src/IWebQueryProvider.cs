/*
 * Creates web queries per HTTP verb. The generic methods carry the result type the client
 * deserializes the response into.
 */
namespace BelviDor.Shared.Client
{
    public interface IWebQueryProvider 
    {
        IWebQuery Post(string url, object body);
        IWebQuery<TResult> Post<TResult>(string url, object body);
        IWebQuery<TResult> Get<TResult>(string url);
        IWebQuery Delete(string url);
        IWebQuery Delete(string url, object body);
        IWebQuery Put(string url, object body);
    }
}
