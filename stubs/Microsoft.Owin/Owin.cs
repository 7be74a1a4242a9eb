// Stand-in for Microsoft.Owin (Katana), which NuGet does not serve: the middleware base, a request
// context over System.Web's HttpContextBase, the app builder and the start-up attribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Security;
using Owin;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
        T Get<T>(string key);
    }

    public interface IOwinRequest
    {
        string Method { get; }
        Uri Uri { get; }
        string Path { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        void Redirect(string location);
        void OnSendingHeaders(Action<object> callback, object state);
    }

    /// <summary>
    /// One request: the environment holds the System.Web context under its type name, as Katana's
    /// System.Web host does. The host calls SendingHeaders once before the response goes out.
    /// </summary>
    public class OwinContext : IOwinContext, IOwinRequest, IOwinResponse, IAuthenticationManager
    {
        private readonly List<Tuple<Action<object>, object>> sendingHeaders = new List<Tuple<Action<object>, object>>();

        public OwinContext(HttpContextBase httpContext)
        {
            HttpContext = httpContext;
            Environment[typeof(HttpContextBase).FullName] = httpContext;
        }

        private HttpContextBase HttpContext { get; }

        /// <summary>
        /// Holds only the System.Web context, where Katana's environment also carries the owin.*
        /// request and response keys.
        /// </summary>
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
        public IOwinRequest Request => this;
        public IOwinResponse Response => this;
        public IAuthenticationManager Authentication => this;

        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) ? (T)value : default(T);

        string IOwinRequest.Method => HttpContext.Request.HttpMethod;
        Uri IOwinRequest.Uri => HttpContext.Request.Url;
        /// <summary>
        /// Returns System.Web's Path, which includes the application's virtual path, as a plain
        /// string. Katana's Path is a PathString relative to PathBase.
        /// </summary>
        string IOwinRequest.Path => HttpContext.Request.Path;

        public int StatusCode
        {
            get { return HttpContext.Response.StatusCode; }
            set { HttpContext.Response.StatusCode = value; }
        }

        public void Redirect(string location)
        {
            HttpContext.Response.StatusCode = 302;
            HttpContext.Response.RedirectLocation = location;
        }

        public void OnSendingHeaders(Action<object> callback, object state) => sendingHeaders.Add(Tuple.Create(callback, state));

        public void SendingHeaders()
        {
            // Registered last runs first, as in Katana.
            foreach (var callback in Enumerable.Reverse(sendingHeaders.ToList()))
            {
                callback.Item1(callback.Item2);
            }
            sendingHeaders.Clear();
        }

        public ClaimsPrincipal User
        {
            get { return HttpContext.User as ClaimsPrincipal; }
            set { HttpContext.User = value; }
        }

        public AuthenticationResponseGrant AuthenticationResponseGrant { get; set; }
        public AuthenticationResponseRevoke AuthenticationResponseRevoke { get; set; }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            AuthenticationResponseGrant = new AuthenticationResponseGrant(new ClaimsPrincipal(identities), properties ?? new AuthenticationProperties());
        }

        public void SignOut(AuthenticationProperties properties, params string[] authenticationTypes)
        {
            AuthenticationResponseRevoke = new AuthenticationResponseRevoke(authenticationTypes, properties ?? new AuthenticationProperties());
        }
    }
}

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> middlewares = new List<Tuple<Type, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            // Only a middleware Type is accepted, and each Type needs a constructor taking the
            // next middleware and then the given arguments. Katana's Use also takes delegates and
            // instances.
            middlewares.Add(Tuple.Create((Type)middleware, args));
            return this;
        }

        /// <summary>Chains the middlewares in the order added; the last one's Next is <paramref name="end"/>.</summary>
        public OwinMiddleware Build(OwinMiddleware end)
        {
            var next = end;
            foreach (var middleware in Enumerable.Reverse(middlewares))
            {
                next = (OwinMiddleware)Activator.CreateInstance(middleware.Item1, new object[] { next }.Concat(middleware.Item2).ToArray());
            }
            return next;
        }
    }
}

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) => app.Use(typeof(T), args);
    }
}
