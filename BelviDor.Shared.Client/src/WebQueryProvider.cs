/*
 * Creates WebQuery objects for each HTTP verb after checking the arguments. Post, Put and the
 * two-argument Delete require a non-null body, while Get and the one-argument Delete build queries
 * without one.
 */
using System;
using System.Net.Http;

namespace BelviDor.Shared.Client
{
    public class WebQueryProvider : IWebQueryProvider
    {
        #region Public Methods

        /// <summary>
        /// Returns the non-generic query, so the HTTP client discards the response body on success.
        /// </summary>
        public IWebQuery Post(string url, object body)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            // A null body throws here rather than producing a POST with no content, because
            // GetRequest adds content only when the body is non-null.
            if (body == null)
                throw new ArgumentNullException(nameof(body));

            return new WebQuery(HttpMethod.Post, url, body);

        }

        /// <summary>
        /// Same checks as Post, but the typed query lets Execute&lt;TResult&gt; deserialize the
        /// response.
        /// </summary>
        public IWebQuery<TResult> Post<TResult>(string url, object body)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            if (body == null)
                throw new ArgumentNullException(nameof(body));

            return new WebQuery<TResult>(HttpMethod.Post, url, body);
        }

        public IWebQuery<TResult> Get<TResult>(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            // No body, so GetRequest attaches no content. Parameters go in through
            // AddQueryStringParameter.
            return new WebQuery<TResult>(HttpMethod.Get, url);
        }

        public IWebQuery Delete(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));
            // Without a body the request has no content, unlike the overload below.
            return new WebQuery(HttpMethod.Delete, url);

        }

        public IWebQuery Delete(string url, object body)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            if (body == null)
                throw new ArgumentNullException(nameof(body));

            // The body is serialized as JSON content on the DELETE request, like POST and PUT.
            return new WebQuery(HttpMethod.Delete, url, body);
        }

        public IWebQuery Put(string url, object body)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            if (body == null)
                throw new ArgumentNullException(nameof(body));

            // No typed overload exists, so a PUT response body is never returned to the caller.
            return new WebQuery(HttpMethod.Put, url, body);
        }

        #endregion
    }
}
