using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer.Configuration
{
    /// <summary>
    /// Records every exception an MVC action throws; the exception is left unhandled.
    /// </summary>
    public class ExceptionFilter : IExceptionFilter
    {
        private readonly ILogger<ExceptionFilter> myLogger;

        public ExceptionFilter(ILogger<ExceptionFilter> logger)
        {
            myLogger = logger;
        }

        public void OnException(ExceptionContext context)
        {
            myLogger.LogError(context.Exception, "Unhandled exception in {0}", context.ActionDescriptor.DisplayName);
        }
    }
}
