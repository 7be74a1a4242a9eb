/*
 * Contract for running web queries. The non-generic Execute discards the response, and the generic
 * methods return the deserialized result. Errors go through the given handler and localizer.
 */
using System;
using System.Threading.Tasks;

namespace BelviDor.Shared.Client
{
    public interface IHttpClient : IDisposable
    {
        void Execute(IWebQuery query, IErrorHandler errorHandler, IMessageLocalizer localizer);
        TResult Execute<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer);
        Task<TResult> ExecuteAsync<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer);
    }
}
