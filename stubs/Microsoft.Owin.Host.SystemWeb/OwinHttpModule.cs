// Stand-in for Microsoft.Owin.Host.SystemWeb (Katana's System.Web host), which NuGet does not serve.
// The module builds the pipeline once from the [assembly: OwinStartup] class (or the appSetting
// "owin:appStartup") and runs it on every request once session state is acquired, so middleware and
// their notifications can read the session; a middleware that does not call on ends the request.
// The pipeline runs on the request's own thread (its awaits resume there), because Mono's
// HttpContext.Current does not follow an await onto another thread.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.SessionState;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        private const string ContextKey = "owin.Context";
        private const string EndReachedKey = "owin.EndReached";
        private static readonly Lazy<OwinMiddleware> Pipeline = new Lazy<OwinMiddleware>(BuildPipeline);

        public void Init(HttpApplication application)
        {
            // Paths that no MVC handler claims still get a session for the middleware.
            application.PostAuthenticateRequest += (sender, e) => ((HttpApplication)sender).Context.SetSessionStateBehavior(SessionStateBehavior.Required);
            application.PostAcquireRequestState += (sender, e) => RequestThreadContext.Run(() => RunAsync(sender, e));
            application.EndRequest += (sender, e) => (((HttpApplication)sender).Context.Items[ContextKey] as OwinContext)?.SendingHeaders();
        }

        public void Dispose()
        {
        }

        private static async Task RunAsync(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var httpContext = new HttpContextWrapper(application.Context);
            var owinContext = new OwinContext(httpContext);
            application.Context.Items[ContextKey] = owinContext;
            await Pipeline.Value.Invoke(owinContext);
            if (!application.Context.Items.Contains(EndReachedKey))
            {
                application.CompleteRequest();
            }
        }

        private static OwinMiddleware BuildPipeline()
        {
            var startupName = ConfigurationManager.AppSettings["owin:appStartup"];
            var startupType = string.IsNullOrEmpty(startupName)
                ? AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>())
                    .Select(a => a.StartupType)
                    .FirstOrDefault()
                : Type.GetType(startupName, true);
            var builder = new AppBuilder();
            if (startupType != null)
            {
                var startup = Activator.CreateInstance(startupType);
                startupType.GetMethod("Configuration").Invoke(startup, new object[] { builder });
            }
            return builder.Build(new EndMiddleware());
        }

        internal static OwinContext GetContext(HttpContextBase context) => context.Items[ContextKey] as OwinContext;

        /// <summary>Runs a task to its end on this thread, with its continuations queued back here.</summary>
        private sealed class RequestThreadContext : SynchronizationContext
        {
            private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) => queue.Add(Tuple.Create(d, state));

            public static void Run(Func<Task> work)
            {
                var previous = Current;
                var context = new RequestThreadContext();
                SetSynchronizationContext(context);
                // Mono keeps HttpContext.Current in this thread's non-flowing call context, which an
                // await's continuation loses when it runs in a captured execution context: capture none.
                var flow = ExecutionContext.SuppressFlow();
                try
                {
                    var task = work();
                    task.ContinueWith(_ => context.queue.CompleteAdding(), TaskScheduler.Default);
                    foreach (var item in context.queue.GetConsumingEnumerable())
                    {
                        item.Item1(item.Item2);
                    }
                    task.GetAwaiter().GetResult();
                }
                finally
                {
                    flow.Undo();
                    SetSynchronizationContext(previous);
                }
            }
        }

        /// <summary>The end of the pipeline: the request goes on to its System.Web handler.</summary>
        private sealed class EndMiddleware : OwinMiddleware
        {
            public EndMiddleware()
                : base(null) { }

            public override Task Invoke(IOwinContext context)
            {
                context.Get<HttpContextBase>(typeof(HttpContextBase).FullName).Items[EndReachedKey] = true;
                return Task.CompletedTask;
            }
        }
    }
}

namespace System.Web
{
    using Microsoft.Owin;

    public static class HttpContextBaseExtensions
    {
        /// <summary>The request's OWIN context; outside the OWIN host (tests) a new one over the context.</summary>
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            return Microsoft.Owin.Host.SystemWeb.OwinHttpModule.GetContext(context) ?? new OwinContext(context);
        }
    }
}
