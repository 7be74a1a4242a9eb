/*
 * Adds browser security headers, just before the result executes, to responses that render a view.
 * Each header is added only if it is absent, so a value set earlier by a controller or another
 * filter is kept. Results that are not a ViewResult, such as JSON or redirects, get none of these
 * headers.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Telrirex.IdentityServer.FilterAttributes
{
    public class SecurityHeadersFilterAttribute : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext context)
        {
            var result = context.Result;
            if (result is ViewResult)
            {
                if (!context.HttpContext.Response.Headers.ContainsKey("X-Content-Type-Options"))
                {
                    context.HttpContext.Response.Headers.Add("X-Content-Type-Options", "nosniff");
                }

                if (!context.HttpContext.Response.Headers.ContainsKey("X-Frame-Options"))
                {
                    context.HttpContext.Response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
                }

                if (!context.HttpContext.Response.Headers.ContainsKey("Content-Security-Policy"))
                {
                    // The policy loads content from the same origin only and also allows data:
                    // images. It blocks plugins and framing by any page, and sandboxes the
                    // document while still allowing forms, scripts, popups and same-origin access.
                    // It permits inline styles and eval in scripts.
                    string csp = "default-src 'self'; img-src 'self' data:; object-src 'none'; " +
                        "frame-ancestors 'none'; sandbox allow-forms allow-same-origin allow-scripts allow-popups; base-uri 'self'; " +
                        "style-src 'self' 'unsafe-inline'; script-src 'self' 'unsafe-eval';";
                    context.HttpContext.Response.Headers.Add("Content-Security-Policy", csp);
                }

                if (!context.HttpContext.Response.Headers.ContainsKey("Referrer-Policy"))
                {
                    context.HttpContext.Response.Headers.Add("Referrer-Policy", "no-referrer");
                }
            }
        }
    }
}
