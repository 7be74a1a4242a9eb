/*
 * Drives the MVC web app without a server. Routes are built as at start-up, requests come from Moq
 * mocks of HttpContextBase, and filters, controllers and actions are called directly. The tests
 * check that each job URL reaches its area, controller and action, and that generated area links
 * route back. They also check that the dashboard API route gets session state, and how anonymous,
 * Ajax and expired-session requests are answered. Further checks cover service calls failing into
 * the controllers' Ajax error, what the error pages return, and that saving app permissions needs
 * an anti-forgery token.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Moq;
using PririNor.Web;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;
using Xunit;

namespace Backend.Tests.WebAreas
{
    /// <summary>The browser's jobs of the web app as MVC runs them: routes, filters and controllers.</summary>
    public class WebJobsTests
    {
        /// <summary>
        /// Area routes are registered before MvcApplication.RegisterRoutes because routing takes
        /// the first route that matches, and the site's general routes would otherwise catch area
        /// URLs. Each non-abstract AreaRegistration in the web assembly is created by reflection
        /// and registered under its own area name.
        /// </summary>
        private static RouteCollection SiteRoutes()
        {
            // As Application_Start: every area first, then the site's own routes.
            var routes = new RouteCollection();
            foreach (var type in typeof(MvcApplication).Assembly.GetTypes().Where(t => typeof(AreaRegistration).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var registration = (AreaRegistration)Activator.CreateInstance(type);
                registration.RegisterArea(new AreaRegistrationContext(registration.AreaName, routes));
            }
            MvcApplication.RegisterRoutes(routes);
            return routes;
        }

        /// <summary>
        /// Builds just enough of a request for routing, URL generation and filters: routing reads
        /// the app-relative path prefixed with ~, and MVC's Ajax check reads the X-Requested-With
        /// value.
        /// </summary>
        private static Mock<HttpContextBase> Context(string path, bool ajax = false, bool authenticated = false)
        {
            var request = new Mock<HttpRequestBase>();
            request.Setup(r => r.AppRelativeCurrentExecutionFilePath).Returns("~" + path);
            request.Setup(r => r.PathInfo).Returns(string.Empty);
            request.Setup(r => r.ApplicationPath).Returns("/");
            request.Setup(r => r["X-Requested-With"]).Returns(ajax ? "XMLHttpRequest" : null);
            request.Setup(r => r.IsAuthenticated).Returns(authenticated);
            var response = new Mock<HttpResponseBase>();
            // StatusCode is a tracked property starting at 200, so the code a filter or action
            // sets can be read back.
            response.SetupProperty(r => r.StatusCode, 200);
            // URLs pass through unchanged, so generated links equal the route path.
            response.Setup(r => r.ApplyAppPathModifier(It.IsAny<string>())).Returns<string>(s => s);
            var context = new Mock<HttpContextBase>();
            context.Setup(c => c.Request).Returns(request.Object);
            context.Setup(c => c.Response).Returns(response.Object);
            context.Setup(c => c.Items).Returns(new System.Collections.Hashtable());
            // An identity with an empty name counts as not authenticated, matching the request
            // flag.
            context.Setup(c => c.User).Returns(new System.Security.Principal.GenericPrincipal(
                new System.Security.Principal.GenericIdentity(authenticated ? "ann" : string.Empty), new string[0]));
            return context;
        }

        [Fact]
        public void EveryJobUrlReachesItsAreaControllerAndAction()
        {
            var routes = SiteRoutes();
            // Each entry is the path, the expected area (empty for site routes), the controller
            // and the action.
            var jobs = new[]
            {
                ("/", "", "Home", "Index"), ("/de-DE", "", "Home", "Index"), ("/Account/Landing", "Accounts", "Account", "Landing"),
                ("/Logout", "Accounts", "Account", "Logout"), ("/Reports", "Reports", "Report", "Reports"),
                ("/Upload/UploadReport", "Reports", "Upload", "UploadReport"), ("/Report/Versions/1", "Reports", "Report", "Versions"),
                ("/Report/ShareReports", "Reports", "Report", "ShareReports"), ("/Report/RunHistory/1", "Reports", "Report", "RunHistory"),
                ("/ReportsApp", "ReportsApp", "Report", "Index"), ("/ReportApp/CancelReports", "ReportsApp", "Report", "CancelReports"),
                ("/ReportApp/DownloadReportRun/1", "ReportsApp", "Report", "DownloadReportRun"),
                ("/ScheduledTasks", "Reports", "ScheduledTask", "ScheduledTasks"), ("/ScheduledTask/Delete", "Reports", "ScheduledTask", "Delete"),
                ("/Budgets", "Budgets", "Budget", "Budgets"), ("/Budget/FormAssign", "Budgets", "Budget", "FormAssign"),
                ("/DataSources", "DataSources", "DataSource", "Index"), ("/DataSources/edit/general/1", "DataSources", "DataSource", "Index"),
                ("/DataSource/AddDataSource", "", "DataSource", "AddDataSource"),
                ("/Dashboards", "Dashboards", "Dashboard", "Dashboards"), ("/Settings", "Settings", "Setting", "General"),
                ("/Setting/SendTestEmail", "Settings", "Setting", "SendTestEmail"), ("/Setting/Email", "Settings", "Setting", "Email"), ("/error", "", "Error", "Index"),
                ("/Error/NotAuthorized", "", "Error", "NotAuthorized"),
            };
            foreach (var (path, area, controller, action) in jobs)
            {
                // Only the path differs between requests; each is routed against the same table.
                var data = routes.GetRouteData(Context(path).Object);
                // The path is the failure message, so a URL that matches no route is named.
                Assert.True(data != null, path);
                // Site routes set no area token, so a missing area is compared as an empty string.
                Assert.Equal((area, controller, action), ((string)data.DataTokens["area"] ?? "", (string)data.Values["controller"], (string)data.Values["action"]));
            }

            // The data sources' Ajax calls go by the site route to the area's controller; the links
            // the other area views write (Url.Action with their area) lead back to the same action.
            foreach (var (area, controller, action) in new[] { ("Reports", "Report", "ShareReports"), ("Settings", "Setting", "Email") })
            {
                // Generates the URL of the action for the given area from a request on that area's
                // landing path.
                var link = new UrlHelper(new RequestContext(Context("/" + area).Object, routes.GetRouteData(Context("/" + area).Object)), routes)
                    .Action(action, controller, new { area });
                var back = routes.GetRouteData(Context(link).Object);
                Assert.Equal((area, controller, action), ((string)back.DataTokens["area"], (string)back.Values["controller"], (string)back.Values["action"]));
            }
        }

        [Fact]
        public void TheDashboardClientApiGetsTheSessionItsActionsRead()
        {
            // As Application_Start: the Web API route goes to the site's route table.
            System.Web.Http.GlobalConfiguration.Configure(MvcApplication.RegisterApiRoutes);
            var context = Context("/api/DashboardClient/ReadDashboards").Object;
            // The route is looked up in the global RouteTable.Routes that Configure filled, which
            // is state shared across the process.
            var data = RouteTable.Routes.GetRouteData(context);

            // The handler built for the API route must require session state, since the dashboard
            // actions read the session.
            Assert.IsAssignableFrom<System.Web.SessionState.IRequiresSessionState>(data.RouteHandler.GetHttpHandler(new RequestContext(context, data)));
        }

        [Fact]
        public void AnonymousPagesGoToSignInAjaxGets401AndAnExpiredSessionSignsOutToTheTimedOutLanding()
        {
            // Each pass asks AjaxAuthorizeAttribute about an anonymous request for Budgets, first
            // as a page, then as Ajax.
            var controller = new PririNor.Web.Areas.Budgets.Controllers.BudgetController();
            foreach (var ajax in new[] { false, true })
            {
                // The action descriptor comes from the controller type; the empty
                // ControllerContext only serves to find the action by name.
                var context = new AuthorizationContext(new ControllerContext(Context("/Budgets", ajax).Object, new RouteData(), controller),
                    new ReflectedControllerDescriptor(controller.GetType()).FindAction(new ControllerContext(), "Budgets"));
                new AjaxAuthorizeAttribute().OnAuthorization(context);
                // A plain 401 is what the OpenID Connect middleware turns into the sign-in redirect.
                Assert.Equal(401, ((HttpStatusCodeResult)context.Result).StatusCode);
                // Pages get HttpUnauthorizedResult, while Ajax gets a 401 of another result type,
                // so the two are told apart by type.
                Assert.Equal(ajax, !(context.Result is HttpUnauthorizedResult));
            }

            // An authenticated request whose mock context gives no session stands for an expired
            // session.
            var expired = new ActionExecutingContext(new ControllerContext(Context("/Budgets", authenticated: true).Object, new RouteData(), controller),
                new Mock<ActionDescriptor>().Object, new System.Collections.Generic.Dictionary<string, object>());
            new SessionExpiredAttribute().OnActionExecuting(expired);
            var logout = (RedirectToRouteResult)expired.Result;
            // The filter must redirect to Account Logout with isSessionTimeout set to true.
            Assert.Equal(("Account", "Logout", true), ((string)logout.RouteValues["controller"], (string)logout.RouteValues["action"], (bool)logout.RouteValues["isSessionTimeout"]));

            // The sign-out for a time-out lands on the home page with the flag its Index reads.
            var routes = SiteRoutes();
            // Logout is called with a real HttpContext.Current holding an in-process session, and
            // the static is reset to null straight after the call.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Logout", ""), new HttpResponse(new System.IO.StringWriter()));
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new System.Web.SessionState.HttpSessionStateContainer("s1",
                new System.Web.SessionState.SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false));
            // The UrlHelper uses the site's routes so the controller can build route-based
            // redirects.
            var account = new PririNor.Web.Areas.Accounts.Controllers.AccountController { Url = new UrlHelper(new RequestContext(Context("/Logout").Object, new RouteData()), routes) };
            var home = (RedirectToRouteResult)account.Logout(isSessionTimeout: true);
            HttpContext.Current = null;
            // Builds the redirect URL from the route name and values; the timeout flag ends up in
            // the query string.
            var url = UrlHelper.GenerateUrl(home.RouteName, null, null, home.RouteValues, routes, new RequestContext(Context("/Logout").Object, new RouteData()), false);
            // Only the part before ? is routed, and it must reach Home.
            var data = routes.GetRouteData(Context(url.Split('?')[0]).Object);
            Assert.Equal("Home", data.Values["controller"]);
            Assert.Contains("timeout=True", url);
        }

        [Fact]
        public void EachAreasServiceJobStopsAtTheServiceTierWithTheControllersAjaxError()
        {
            // No service tier is configured here: each job reaches the Telrirex.Services.Client client, which refuses.
            var budgets = new PririNor.Web.Areas.Budgets.Controllers.BudgetController();
            var tasks = new PririNor.Web.Areas.Reports.Controllers.ScheduledTaskController();
            var dataSources = new PririNor.Web.Areas.DataSources.Controllers.DataSourceController();
            var settings = new PririNor.Web.Areas.Settings.Controllers.SettingController();
            var reports = new PririNor.Web.Areas.Reports.Controllers.ReportController();
            var reportsApp = new PririNor.Web.Areas.ReportsApp.Controllers.ReportController();
            // Each job pairs a controller with one action that needs the service tier.
            var jobs = new (Controller, Action)[]
            {
                (budgets, () => budgets.ReadBudgets("2025")),
                (tasks, () => tasks.Delete(new long[] { 1 })),
                (dataSources, () => dataSources.DeleteDataSources(new long[] { 1 })),
                (settings, () => settings.SendTestEmail("me@example.test", new PririNor.Web.Areas.Settings.Models.EmailSettingsViewModel("Email"))),
                (reports, () => reports.RunReports(new[] { Guid.NewGuid() })),
                (reportsApp, () => reportsApp.ReportsGrid(new Telrirex.Services.Shared.Web.DataRequest(), null)),
            };
            foreach (var (controller, job) in jobs)
            {
                // The exception must not be a NullReferenceException, so a job that fails on a
                // missing object does not count.
                var exception = Assert.ThrowsAny<Exception>(job);
                Assert.IsNotType<NullReferenceException>(exception);
                var context = Context("/", ajax: true);
                // The exception is handed to the controller's own exception filter with an Ajax
                // request; the cast is needed because Controller implements IExceptionFilter
                // explicitly and keeps OnException protected.
                var exceptionContext = new ExceptionContext(new ControllerContext(context.Object, new RouteData(), controller), exception);
                ((IExceptionFilter)controller).OnException(exceptionContext);
                // The filter must mark the exception handled, answer 400, and return JSON whose
                // exceptionType is the exception's type name.
                Assert.True(exceptionContext.ExceptionHandled);
                Assert.Equal(400, context.Object.Response.StatusCode);
                var data = ((JsonResult)exceptionContext.Result).Data;
                // exceptionType is read by reflection because the data's type is not known here.
                Assert.Equal(exception.GetType().Name, data.GetType().GetProperty("exceptionType").GetValue(data));
            }
        }

        [Fact]
        public void ErrorPagesAnswerTheirStatusWithTheirView()
        {
            // Index answers 500 with the InternalError view; NotFound answers 404 and
            // NotAuthorized 200, both with the default, empty view name.
            foreach (var (action, status, view) in new[] { ("Index", 500, "InternalError"), ("NotFound", 404, ""), ("NotAuthorized", 200, "") })
            {
                var context = Context("/Error/" + action);
                var controller = new ErrorController();
                // The ControllerContext carries the mocked response, whose StatusCode the action
                // sets.
                controller.ControllerContext = new ControllerContext(context.Object, new RouteData(), controller);

                // Actions are called by name through reflection with the same message, which each
                // must place in ViewBag.ErrorMessage.
                var result = (ViewResult)typeof(ErrorController).GetMethod(action).Invoke(controller, new object[] { "Boom" });

                Assert.Equal(status, context.Object.Response.StatusCode);
                Assert.Equal(view, result.ViewName);
                Assert.Equal("Boom", controller.ViewBag.ErrorMessage);
            }
        }

        [Fact]
        public void SavingTheAppPermissionsIsRefusedWithoutThePagesAntiForgeryToken()
        {
            // A signed-in administrator's post that carries no token of the permissions page.
            var controller = new PririNor.Web.Areas.Settings.Controllers.SettingController();
            var context = Context("/Setting/SaveAppPermissions", authenticated: true);
            // Response.Cache returns a mock so a filter that sets the cache policy gets an object
            // rather than null.
            Mock.Get(context.Object.Response).Setup(r => r.Cache).Returns(new Mock<HttpCachePolicyBase>().Object);
            var controllerContext = new ControllerContext(context.Object, new RouteData(), controller);
            var action = new ReflectedActionDescriptor(controller.GetType().GetMethod("SaveAppPermissions"), "SaveAppPermissions",
                new ReflectedControllerDescriptor(controller.GetType()));
            // Anti-forgery validation reads the request through HttpContext.Current, so a real
            // context carrying no tokens is installed; finally resets it even when the assertion
            // fails.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Setting/SaveAppPermissions", ""), new HttpResponse(new System.IO.StringWriter()));
            try
            {
                // The authorization filters of the action, as MVC runs them before the action.
                Assert.Throws<HttpAntiForgeryException>(() =>
                {
                    // FilterAttributeFilterProvider gathers the filter attributes of the
                    // controller and the action; only authorization filters are run, in the order
                    // returned, and the first one to throw ends the loop.
                    foreach (var filter in new FilterAttributeFilterProvider().GetFilters(controllerContext, action).Select(f => f.Instance).OfType<IAuthorizationFilter>())
                        filter.OnAuthorization(new AuthorizationContext(controllerContext, action));
                });
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
