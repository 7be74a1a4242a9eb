using GartaDex.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Linq;

namespace Telrirex.IdentityServer.FilterAttributes
{
    public class CultureFilterAttribute : ActionFilterAttribute
    {
        const string DefaultCulture = "en-US";
        const string CultureKey = "Culture"; // key for form values
        const string CultureCookieKey = "CultureCookie"; // key for cookies
        const string QueryLanguageKey = "language"; // key for query string

        IHostingEnvironment myHostingEnvironment;

        public CultureFilterAttribute(IHostingEnvironment hostingEnvironment)
        {
            this.myHostingEnvironment = hostingEnvironment;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // try getting the culture values from posted form data
            var httpContext = filterContext.HttpContext;
            string culture;
            // The order is form field, then query string, then cookie, then Accept-Language
            // header. The first source whose key is present wins, even when its value is blank.
            if (httpContext.Request.HasFormContentType && httpContext.Request.Form.ContainsKey(CultureKey))
            {
                culture = (string)httpContext.Request.Form[CultureKey];
            }
            // next try getting the culture value from query string
            else if (httpContext.Request.Query.ContainsKey(QueryLanguageKey))
            {
                culture = (string)httpContext.Request.Query[QueryLanguageKey];
            }
            // next try getting the culture value from cookies
            // finally try reading preffered culture from the header
            else
            {
                culture = httpContext.Request.Cookies.ContainsKey(CultureCookieKey) ? httpContext.Request.Cookies[CultureCookieKey] : GetCultureFromHeader(httpContext);
            }

            // A blank value from the winning source goes to en-US. The remaining sources are not
            // tried.
            if (string.IsNullOrWhiteSpace(culture))
            {
                // no culture value found from any place, use default one
                culture = DefaultCulture;
            }

            // set cookie with specified culture
            var option = new CookieOptions
            {
                Expires = System.DateTime.Today.AddDays(30)
            };
            // The cookie is written on every action, so its 30-day expiry restarts from today on
            // each request.
            httpContext.Response.Cookies.Append(CultureCookieKey, culture, option);

            // update thread culture

            WebUtility.SetThreadCulture(culture);

            // ViewBag is set only for controllers deriving from Controller; other controllers skip
            // it.
            if (filterContext.Controller is Controller controller)
            {
                controller.ViewBag.Culture = culture;
            }
        }

        private string GetCultureFromHeader(HttpContext httpContext)
        {
            string cultureFromHeader = string.Empty;

            if (httpContext.Request.Headers.TryGetValue("accept-language", out var headerValue))
            {
                var acceptedLanguages = WebUtility.GetBrowserAcceptedLanguages(headerValue);

                // Supported cultures are the names of subfolders under /localization in the web
                // root. The query is deferred and re-enumerated for each accepted language tested.
                var supportedLanguagues = myHostingEnvironment.WebRootFileProvider
                    .GetDirectoryContents("/localization")
                    .Where(c => c.IsDirectory)
                    .Select(d => d.Name);


                // Takes the first accepted language, in returned order, that contains any
                // supported folder name as a substring. For example, "en-GB" matches a folder
                // named "en".
                var currentCulture = acceptedLanguages.FirstOrDefault(c => supportedLanguagues.Any(s => c.Contains(s)));
                if (!string.IsNullOrEmpty(currentCulture))
                {
                    cultureFromHeader = currentCulture;
                }
            }

            // An empty string is returned when the header is absent or nothing matches; the caller
            // then uses the default.
            return cultureFromHeader;
        }
    }
}
