/*
 * Default IWebQuery implementation. The method, relative URL and optional body are fixed at
 * construction, while query parameters can be added until BuildUrl appends them. The generic
 * subclass adds nothing but the result type that IWebQuery<TResult> needs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace BelviDor.Shared.Client
{
    internal class WebQuery : IWebQuery
    {
        #region Private Members

        /// <summary>
        /// Keyed by parameter name, so each name appears once in the built URL.
        /// </summary>
        private Dictionary<string, object> QueryString { get; } = new Dictionary<string, object>();

        #endregion

        #region Constructor(s)

        public WebQuery(HttpMethod method, string url, object body = null)
        {
            // A blank URL or a null method throws here, so every query has a usable request line.
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));

            Method = method ?? throw new ArgumentNullException(nameof(method));

            Url = url;

            Body = body;
        }

        #endregion

        #region Properties

        public HttpMethod Method { get; }

        public string Url { get; }

        public object Body { get; }

        #endregion

        #region Public Methods

        public void AddQueryStringParameter(string name, object value)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Adding the same name again replaces the earlier value instead of repeating the
            // parameter.
            QueryString[name] = value;
        }

        public string BuildUrl()
        {
            var urlBuilder = new StringBuilder(Url);
            // The "?" is always appended. The Length-- below then removes either the trailing "&"
            // or, when there are no parameters, the "?" itself.
            urlBuilder.Append("?");

            // Names and values are written with their ToString(), URL-encoded.
            foreach (var kvp in QueryString)
                urlBuilder.Append($"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString($"{kvp.Value}")}&");

            // Example: Url "items" with id=5 and q="a b" builds "items?id=5&q=a%20b&", and
            // trimming the last character gives "items?id=5&q=a%20b". With no parameters, "items?"
            // trims back to "items".
            urlBuilder.Length--;
            return urlBuilder.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Same behavior as WebQuery. The type parameter only lets the HTTP client deserialize the
    /// response as TResult.
    /// </summary>
    internal class WebQuery<TResult> : WebQuery, IWebQuery<TResult>
    {
        #region Constructor(s)

        public WebQuery(HttpMethod method, string url, object body = null)
            : base(method, url, body)
        {
        }

        #endregion
    }
}
