/*
 * Describes one request: method, relative URL, optional body, and query parameters merged into the
 * URL by BuildUrl.
 */
using System.Net.Http;

namespace BelviDor.Shared.Client
{
    public interface IWebQuery
    {
        HttpMethod Method { get; }

        string Url { get; }

        object Body { get; }

        void AddQueryStringParameter(string name, object value);

        string BuildUrl();
    }  
}
