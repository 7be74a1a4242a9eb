/*
 * Covers three web-area helpers: the dashboard client controller without a service tier, the
 * settings scopes shown for a cube data source, and the order of the web portal's activation
 * checks.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using GartaDex;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Areas.DataSources.Helpers;
using PririNor.Web.Areas.DataSources.Models.Cubes;
using PririNor.Web.Areas.Dashboards.Controllers;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models.Activation;
using Xunit;

namespace Backend.Tests.WebAreas
{
    public class WebAreasTests
    {
        [Fact]
        public void DashboardClientReadDashboardsWithoutServiceTierAnswersInternalServerError()
        {
            // The controller needs a Request and a Configuration to build its response. With no
            // service tier reachable, it is expected to answer 500 with a message that mentions
            // "Host".
            var controller = new DashboardClientController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };

            var response = controller.ReadDashboards();

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Host", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void CubeScopesHideWindowsAuthenticationAndStayEditableForAPersonalSource()
        {
            var info = DataSourceInfo.Create("Cube", DataSourceType.Cube);

            // Scopes come from a fresh cube view model and a personal cube source. The Windows
            // authentication and default company settings must be left out, and every remaining
            // scope must stay editable.
            var scopes = DataSourceSettingsScopesHelper.LoadScopes(new CubeDataSourceViewModel(), info).ToList();

            Assert.NotEmpty(scopes);
            Assert.DoesNotContain(scopes, s => s.PropertyName == "WindowsAuthentication" || s.PropertyName == "DefaultCompany");
            Assert.All(scopes, s => Assert.True(s.IsEditable));
        }

        [Fact]
        public void CspLicenceIsRefusedBeforeTheOtherActivationChecks()
        {
            // The token is both a CSP licence and expired. The expected CspUserNotAuthorized state
            // shows the CSP check is made before the expiry check.
            var token = new ActivationToken(Guid.NewGuid()) { LicenseType = LicenseType.JetCsp, UnlicensedReason = UnlicensedReason.Expired };

            Assert.False(LoginManager.IsWebPortalActivated(token, out var state));
            Assert.Equal(LoginState.CspUserNotAuthorized, state);
            // A null token is refused with NotActivated.
            Assert.False(LoginManager.IsWebPortalActivated(null, out state));
            Assert.Equal(LoginState.NotActivated, state);
        }
    }
}
