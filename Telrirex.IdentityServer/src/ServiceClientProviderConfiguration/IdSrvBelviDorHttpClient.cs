/*
 * Sends queries to a BelviDor service, turning each query's method, URL and body into an HTTP
 * request and the response into either a deserialized result or a handled error. The synchronous
 * and asynchronous Execute methods share one flow. They send through SendRequest or
 * SendRequestAsync, which catch HttpRequestException and return a Result flagged as an error whose
 * Data holds a serialized service error. HandleError then deserializes that data, localizes the
 * message and lets the error handler decide whether to throw. The underlying HttpClient checks
 * server certificates through a custom validator and is disposed together with this object.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using BelviDor.Shared.Client;
using BelviDor.Shared.Client.Exceptions;
using Telrirex.IdentityServer.Services;
using GartaDex.Networking;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer.ServiceClientProviderConfiguration
{
    internal class IdSrvBelviDorHttpClient : IHttpClient, IDisposable
    {
        /// <summary>
        /// Guards Dispose so that the HttpClient is released only once.
        /// </summary>
        private bool disposedValue;

        private HttpClient Client { get; set; }
        /// <summary>
        /// May be null, in which case requests are sent without an Authorization header; it is
        /// invoked for every request built, so a refreshed token is picked up.
        /// </summary>
        private Func<AuthenticationHeaderValue> GetAuthenticationHeader { get; set; }
        private IDataSerializer Serializer { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so this validator already exists
        /// when its callback is attached to the handler.
        /// </summary>
        private JetSslCertificateValidator JstCertValidator { get; } = new JetSslCertificateValidator("4337343036333045453346463146373930414430");

        public IdSrvBelviDorHttpClient(string baseUrl, Func<AuthenticationHeaderValue> getAuthenticationHeader, IDataSerializer serializer)
        {
            // The handler negotiates only the listed TLS versions and hands certificate acceptance
            // to the validator's callback instead of the default check.
            HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                SslProtocols = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11
                             | System.Security.Authentication.SslProtocols.Tls12,
                ServerCertificateCustomValidationCallback = JstCertValidator.ValidateJetGeneratedSslCertHandler
            };

            // baseUrl must be absolute or the Uri constructor throws; the URLs built by queries
            // are resolved against it.
            Client = new HttpClient(httpClientHandler) { BaseAddress = new Uri(baseUrl) };
            GetAuthenticationHeader = getAuthenticationHeader;
            Serializer = serializer;
        }

        public void Execute(IWebQuery query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            var result = SendRequest(query.Method, query.BuildUrl(), query.Body);
            // On success the response body is ignored, since this overload returns nothing.
            if (result.IsError)
            {
                HandleError(result, errorHandler, localizer);
            }
        }

        public TResult Execute<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            var result = SendRequest(query.Method, query.BuildUrl(), query.Body);
            if (result.IsError)
            {
                HandleError(result, errorHandler, localizer);
                // When the error handler accepts the error, the caller gets default(TResult), for
                // example null for a reference type or 0 for int.
                return default(TResult);
            }
            else
            {
                return Serializer.Deserialize<TResult>(result.Data);
            }
        }

        public async Task<TResult> ExecuteAsync<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            var result = await SendRequestAsync(query.Method, query.BuildUrl(), query.Body).ConfigureAwait(false);
            if (result.IsError)
            {
                HandleError(result, errorHandler, localizer);
                return default(TResult);
            }
            else
            {
                return Serializer.Deserialize<TResult>(result.Data);
            }
        }

        private void HandleError(Result result, IErrorHandler errorHandler, IMessageLocalizer localizer)
        {
            BelviDorServiceError error = Serializer.Deserialize<BelviDorServiceError>(result.Data);
            // Falls back to the server's default message when the localizer has no translation and
            // returns null.
            error.TranslatedMessage = localizer.GetTranslatedError(error.Code, error.Parameters) ?? error.DefaultMessage;
            // A false return means the handler did not deal with the error, so it is raised as an
            // exception.
            if (!errorHandler.HandleError(error))
            {
                throw new BelviDorServiceException(error);
            }
        }

        private async Task<Result> SendRequestAsync(HttpMethod method, string url, object body = null)
        {
            using (HttpRequestMessage request = GetRequest(method, url, body))
            {
                // The result starts flagged as an error, so when sending throws
                // HttpRequestException only Data still needs filling.
                Result result = new Result() { IsError = true };

                var logger = Startup.LoggerFactory.CreateLogger<IdSrvBelviDorHttpClient>();
                try
                {
                    logger.LogInformation("Starting BelviDor Http request.");
                    HttpResponseMessage response = await this.Client.SendAsync(request).ConfigureAwait(false);
                    // The body is read for both success and failure, so that an error response can
                    // later be deserialized into a service error.
                    result.Data = response.Content.ReadAsStringAsync().Result;
                    // Any non-2xx status, for example 404, sets IsError and routes the body to
                    // HandleError.
                    result.IsError = !response.IsSuccessStatusCode;
                }
                catch (HttpRequestException exc)
                {
                    logger.LogError(exc, exc.Message);
                    // Builds a substitute error with code 119 and the base address as its only
                    // parameter, so that HandleError can deserialize and localize it like an error
                    // sent by the server.
                    result.Data = Serializer.Serialize(new BelviDorServiceError
                    {
                        Code = 119,
                        Parameters = new string[] { Client.BaseAddress.ToString() },
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// The synchronous counterpart of SendRequestAsync: it blocks on both the send and the body
        /// read and does no logging.
        /// </summary>
        private Result SendRequest(HttpMethod method, string url, object body = null)
        {
            using (HttpRequestMessage request = GetRequest(method, url, body))
            {
                Result result = new Result() { IsError = true };
                try
                {
                    var response = Client.SendAsync(request).GetAwaiter().GetResult();
                    result.Data = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    result.IsError = !response.IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    result.Data = Serializer.Serialize(new BelviDorServiceError
                    {
                        Code = 119,
                        Parameters = new string[] { Client.BaseAddress.ToString() },
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Each call creates a new request, which the calling send method disposes after use
        /// through its using block.
        /// </summary>
        private HttpRequestMessage GetRequest(HttpMethod method, string url, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);

            if (GetAuthenticationHeader != null)
            {
                request.Headers.Authorization = GetAuthenticationHeader();
            }

            if (body != null)
            {
                string data = Serializer.Serialize(body);
                // The body is serialized with the injected serializer and sent as UTF-8 JSON; when
                // the body is null no content is attached.
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
            }

            return request;
        }

        /// <summary>
        /// Carries the raw response text and the error flag from the send methods to the Execute
        /// methods.
        /// </summary>
        private class Result
        {
            public string Data { get; set; }

            public bool IsError { get; set; }
        }

        /// <summary>
        /// The HttpClient is released only when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Client.Dispose();
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
