/*
 * Base class for concrete service clients. Subclasses build queries through WebQueryProvider and
 * run them through the protected Execute methods. Those methods forward each query, the caller's
 * error handler and the shared localizer to the injected IHttpClient.
 */
using System;
using System.Threading.Tasks;

namespace BelviDor.Shared.Client
{
    public abstract class ServiceClientBase : IDisposable
    {
        #region Private Members

        private bool disposedValue;

        #endregion

        #region Properties

        protected IWebQueryProvider WebQueryProvider { get; }

        private IHttpClient Client { get; }

        private IMessageLocalizer Localizer { get; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// All three dependencies are required. A null argument throws ArgumentNullException, so
        /// the Execute methods never see a missing client or localizer.
        /// </summary>
        protected ServiceClientBase(IHttpClient client, IWebQueryProvider webQueryProvider, IMessageLocalizer localizer)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            WebQueryProvider = webQueryProvider ?? throw new ArgumentNullException(nameof(webQueryProvider));
            Localizer = localizer ?? throw new ArgumentNullException(nameof(localizer));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// A subclass chooses the error handler per call. Only the localizer is fixed for the
        /// client's lifetime.
        /// </summary>
        protected void Execute(IWebQuery query, IErrorHandler errorHandler)
        {
            Client.Execute(query, errorHandler, Localizer);
        }

        protected T Execute<T>(IWebQuery<T> query, IErrorHandler errorHandler)
        {
            return Client.Execute(query, errorHandler, Localizer);
        }

        protected async Task<T> ExecuteAsync<T>(IWebQuery<T> query, IErrorHandler errorHandler)
        {
            // ConfigureAwait(false) keeps the rest of the method off the caller's synchronization
            // context, as in the HTTP client.
            return await Client.ExecuteAsync(query, errorHandler, Localizer).ConfigureAwait(false);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Only sets the flag. The injected IHttpClient is not disposed here, so whoever created it
        /// must dispose it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }

        #endregion
    }
}
