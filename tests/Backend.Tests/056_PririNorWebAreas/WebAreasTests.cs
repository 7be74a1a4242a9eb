using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using GartaDex;
using Moq;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Areas.DataSources.Helpers;
using PririNor.Web.Areas.DataSources.Models.Cubes;
using PririNor.Web.Areas.Dashboards.Controllers;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models.Activation;
using Telrirex.Services.Shared.Web;
using Xunit;
using ReportsAppReportController = PririNor.Web.Areas.ReportsApp.Controllers.ReportController;

namespace Backend.Tests.WebAreas
{
    public class WebAreasTests
    {
        [Fact]
        public void ReportsGridWithoutServiceTierMapsTheClientErrorToAnAjaxBadRequest()
        {
            // No service tier is configured here, so the 061 provider refuses to build the client.
            var controller = new ReportsAppReportController();
            var exception = Assert.ThrowsAny<Exception>(() => controller.ReportsGrid(new DataRequest(), null));
            var request = new Mock<HttpRequestBase>();
            request.Setup(r => r["X-Requested-With"]).Returns("XMLHttpRequest");
            var response = new Mock<HttpResponseBase>();
            response.SetupProperty(r => r.StatusCode);
            var httpContext = new Mock<HttpContextBase>();
            httpContext.Setup(c => c.Request).Returns(request.Object);
            httpContext.Setup(c => c.Response).Returns(response.Object);
            var context = new ExceptionContext(new ControllerContext(httpContext.Object, new RouteData(), controller), exception);

            ((IExceptionFilter)controller).OnException(context);

            Assert.True(context.ExceptionHandled);
            Assert.Equal(400, response.Object.StatusCode);
            var data = ((JsonResult)context.Result).Data;
            Assert.Equal(exception.GetType().Name, data.GetType().GetProperty("exceptionType").GetValue(data));
        }

        [Fact]
        public void DashboardClientReadDashboardsWithoutServiceTierAnswersInternalServerError()
        {
            var controller = new DashboardClientController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };

            var response = controller.ReadDashboards();

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Host", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void CubeScopesHideWindowsAuthenticationAndStayEditableForAPersonalSource()
        {
            var info = DataSourceInfo.Create("Cube", DataSourceType.Cube);

            var scopes = DataSourceSettingsScopesHelper.LoadScopes(new CubeDataSourceViewModel(), info).ToList();

            Assert.NotEmpty(scopes);
            Assert.DoesNotContain(scopes, s => s.PropertyName == "WindowsAuthentication" || s.PropertyName == "DefaultCompany");
            Assert.All(scopes, s => Assert.True(s.IsEditable));
        }

        [Fact]
        public void CspLicenceIsRefusedBeforeTheOtherActivationChecks()
        {
            var token = new ActivationToken(Guid.NewGuid()) { LicenseType = LicenseType.JetCsp, UnlicensedReason = UnlicensedReason.Expired };

            Assert.False(LoginManager.IsWebPortalActivated(token, out var state));
            Assert.Equal(LoginState.CspUserNotAuthorized, state);
            Assert.False(LoginManager.IsWebPortalActivated(null, out state));
            Assert.Equal(LoginState.NotActivated, state);
        }
    }
}
