/*
 * Sends web queries through one HttpClient and turns failed calls into errors the caller's handler
 * can act on. Execute and ExecuteAsync build the URL from the query and call SendRequest or
 * SendRequestAsync. Those build the message in GetRequest, send it, and return a Result holding
 * the body text and an error flag. When the flag is set, HandleError deserializes the body as a
 * BelviDorServiceError and localizes it. The handler then decides whether the caller gets a
 * default value or a BelviDorServiceException. A connection failure is turned into an error with
 * the ServiceTierNotRunning code, so it takes the same path as an error reply from the server.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BelviDor.Shared.Client.Exceptions;
using GartaDex;
using GartaDex.Networking;
using Newtonsoft.Json;

namespace BelviDor.Shared.Client
{
    /// <summary>
    /// Sends queries over one HttpClient bound to a base address. It turns non-success responses
    /// and connection failures into BelviDorServiceError values that go to the caller's error handler.
    /// </summary>
    public class BelviDorHttpClient : IHttpClient
    {
        #region Private Members

        private HttpClient Client { get; set; }

        /// <summary>
        /// Called once per request in GetRequest, so the header can change between calls. The
        /// second constructor leaves it null, and then no Authorization header is sent.
        /// </summary>
        private Func<AuthenticationHeaderValue> GetAuthenticationHeader { get; set; }

        private IDataSerializer Serializer { get; set; }

        private bool disposedValue;

        /// <summary>
        /// Carries the raw response text and whether it should be read as an error payload rather
        /// than as the expected result.
        /// </summary>
        private class Result
        {
            public string Data { get; set; }

            public bool IsError { get; set; }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The Uri constructor throws if baseUrl is null or not an absolute URI. Request URLs from
        /// queries are resolved against this base address.
        /// </summary>
        public BelviDorHttpClient(string baseUrl, Func<AuthenticationHeaderValue> getAuthenticationHeader, IDataSerializer serializer)
        {
            var baseUri = new Uri(baseUrl);
            Client = new HttpClient { BaseAddress = baseUri };
            GetAuthenticationHeader = getAuthenticationHeader;
            Serializer = serializer;
        }

        /// <summary>
        /// Authenticates with the process's default credentials through the handler instead of a
        /// header. GetAuthenticationHeader stays null here.
        /// </summary>
        public BelviDorHttpClient(string baseUrl, IDataSerializer serializer)
        {
            var baseUri = new Uri(baseUrl);
            var handler = new WebRequestHandler { UseDefaultCredentials = true };

            Client = new HttpClient(handler) { BaseAddress = baseUri };
            Serializer = serializer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// One validator per client instance. Its handler is given to a new SslValidator on every
        /// send.
        /// </summary>
        private JetSslCertificateValidator JstCertValidator { get; } = new JetSslCertificateValidator(
                "4337343036333045453346463146373930414430");

        #endregion
        #region Public Methods

        /// <summary>
        /// On success the response body is ignored. Only error bodies are read, by HandleError.
        /// </summary>
        public void Execute(IWebQuery query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            var result = SendRequest(query.Method, query.BuildUrl(), query.Body);

            if (result.IsError)
                HandleError(result, errorHandler, localizer);
        }

        public TResult Execute<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            var result = SendRequest(query.Method, query.BuildUrl(), query.Body);

            if (result.IsError == true)
            {
                HandleError(result, errorHandler, localizer);

                // Reached only when the handler returned true. Callers get null for reference
                // types or zero-like values for value types, and cannot tell these apart from a
                // real result.
                return default(TResult);
            }

            // With JsonSerializer, an empty success body throws ArgumentNullException rather than
            // yielding a default.
            return Serializer.Deserialize<TResult>(result.Data);
        }

        public async Task<TResult> ExecuteAsync<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            // ConfigureAwait(false) means the rest of the method does not need the caller's
            // synchronization context.
            var result = await SendRequestAsync(query.Method, query.BuildUrl(), query.Body).ConfigureAwait(false);

            if (result.IsError == true)
            {
                HandleError(result, errorHandler, localizer);

                return default(TResult);
            }

            return Serializer.Deserialize<TResult>(result.Data);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The translation wins when the localizer returns one. A null translation falls back to
        /// the service's default text. If the handler returns false, the error is thrown as a
        /// BelviDorServiceException carrying that message.
        /// </summary>
        private void HandleError(Result result, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            // The error body must deserialize to BelviDorServiceError. With JsonSerializer, an
            // empty body throws ArgumentNullException before the handler is reached.
            var error = Serializer.Deserialize<BelviDorServiceError>(result.Data);

            // For the connection-failure error built in SendRequest, DefaultMessage is null. A
            // null translation then leaves TranslatedMessage null as well.
            error.TranslatedMessage = localizer.GetTranslatedError(error.Code, error.Parameters) ?? error.DefaultMessage;
            if (errorHandler.HandleError(error) == false)
                throw new BelviDorServiceException(error);
        }

        private async Task<Result> SendRequestAsync(HttpMethod method, string url, object body = null)
        {
            using (var request = GetRequest(method, url, body))
            {
                // IsError starts true, so the catch path reports an error without setting the
                // flag.
                var result = new Result { IsError = true };

                try
                {
                    // The SslValidator lives only across the send and the read, and is disposed
                    // when the block ends.
                    using (var sslValidator = new SslValidator(JstCertValidator.ValidateJetGeneratedSslCertHandler))
                    {
                        var response = await Client.SendAsync(request).ConfigureAwait(false);
                        result.Data = response.Content.ReadAsStringAsync().Result;
                        // Any status outside 2xx marks an error. The body is kept in both cases so
                        // HandleError can parse it.
                        result.IsError = !response.IsSuccessStatusCode;
                    }
                }
                catch (HttpRequestException)
                {
                    // The connection failure becomes a serialized error so HandleError treats it
                    // like a server reply. The base address goes in Parameters for the localized
                    // message. Other exceptions, such as a timeout's TaskCanceledException, are
                    // not caught.
                    result.Data = Serializer.Serialize(new BelviDorServiceError
                    {
                        Code = ClientErrorCodes.ServiceTierNotRunning,
                        Parameters = new string[] { Client.BaseAddress.ToString() }
                    });
                }

                return result;
            }
        }

        private Result SendRequest(HttpMethod method, string url, object body = null)
        {
            using (var request = GetRequest(method, url, body))
            {
                var result = new Result { IsError = true };

                try
                {
                    using (var sslValidator = new SslValidator(JstCertValidator.ValidateJetGeneratedSslCertHandler))
                    {
                        // GetAwaiter().GetResult() rethrows HttpRequestException unwrapped.
                        // Blocking with .Result would wrap it in an AggregateException, and the
                        // catch below would miss it.
                        var response = Client.SendAsync(request).GetAwaiter().GetResult();
                        result.Data = response.Content.ReadAsStringAsync().Result;
                        result.IsError = !response.IsSuccessStatusCode;
                    }
                }
                catch (HttpRequestException)
                {
                    result.Data = Serializer.Serialize(new BelviDorServiceError
                    {
                        Code = ClientErrorCodes.ServiceTierNotRunning,
                        Parameters = new string[] { Client.BaseAddress.ToString() }
                    });
                }

                return result;
            }
        }

        /// <summary>
        /// The url is relative to the base address. The request is disposed by the callers' using,
        /// which also disposes its content.
        /// </summary>
        private HttpRequestMessage GetRequest(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url);

            if (GetAuthenticationHeader != null)
                request.Headers.Authorization = GetAuthenticationHeader();

            if (body != null)
            {
                var jsonBody = Serializer.Serialize(body);
                request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            }
            return request;
        }

        /// <summary>
        /// The flag makes later calls no-ops, so the HttpClient is disposed at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Client.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion
    }
}
