/*
 * Checks the token server's protocol endpoints through the shared factory's client: discovery, the
 * authorize endpoint for a known and an unknown client, client-credentials tokens, and
 * impersonation. GetClientTokenAsync gets an access token as the service-tier client for the
 * scopes asked for. IssueAsync presents that token as a bearer to ask for a token of the seeded
 * user, and the impersonate scope decides whether the server issues it.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IdentityServer.Tests
{
    [Collection(TokenServerFactory.Collection)]
    public class TokenServerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own client.
        /// </summary>
        private readonly HttpClient myClient;

        public TokenServerTests(TokenServerFactory factory)
        {
            myClient = factory.CreateClient();
        }

        [Fact]
        public async Task DiscoveryDocumentNamesTheServerAndItsImpersonationEndpoint()
        {
            var document = JObject.Parse(await myClient.GetStringAsync(".well-known/openid-configuration"));

            string authority = myClient.BaseAddress.ToString().TrimEnd('/');
            Assert.Equal(authority, (string)document["issuer"]);
            Assert.Equal(authority + "/api/token/issue", (string)document["impersonate_endpoint"]);
        }

        // The web app (PririNor.Web) sends its sign-in here as Web.config's client with its OWIN start-up's request;
        // a client the server doesn't know gets the error page.
        [Fact]
        public async Task TheWebAppsSignInLeadsToTheLoginFormAndAnUnknownClientToTheErrorPage()
        {
            // The redirect URI is built from scheme, host and port only, so it points at
            // /signin-oidc on the root; the client id is appended to the query for each request.
            string authorize = "connect/authorize?redirect_uri=" + WebUtility.UrlEncode(myClient.BaseAddress.GetLeftPart(System.UriPartial.Authority) + "/signin-oidc")
                + "&response_type=code%20id_token&response_mode=form_post&scope=openid%20profile%20offline_access&nonce=n1&client_id=";

            var login = await myClient.GetAsync(authorize + "webportal");
            Assert.Equal("/identity/Account/Login", login.RequestMessage.RequestUri.AbsolutePath);
            // The login page carries the authorize request in its return URL, HTML-encoded, so the
            // page is decoded before the search.
            Assert.Contains("client_id=webportal", WebUtility.HtmlDecode(await login.Content.ReadAsStringAsync()));

            var error = await myClient.GetAsync(authorize + "nobody");
            Assert.Equal("/identity/Error", error.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("unauthorized_client", await error.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ClientCredentialsGiveATokenForTheServersApi()
        {
            // The token is only decoded here, so its claims can be read.
            var token = new JwtSecurityToken(await GetClientTokenAsync("api-ids api-ids-impersonate"));

            Assert.Equal("service-tier", token.Claims.Single(c => c.Type == "client_id").Value);
            Assert.Contains("identity-server", token.Audiences);
            Assert.Contains(token.Claims, c => c.Type == "scope" && c.Value == "api-ids-impersonate");
        }

        [Fact]
        public async Task ImpersonationIsRefusedWithoutTheImpersonateScope()
        {
            // Without the api-ids-impersonate scope the issue endpoint answers 403.
            var response = await IssueAsync(await GetClientTokenAsync("api-ids"));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        [Fact]
        public async Task ImpersonationIssuesATokenOfTheUser()
        {
            var response = await IssueAsync(await GetClientTokenAsync("api-ids api-ids-impersonate"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
            var token = new JwtSecurityToken((string)body["token"]);
            // The issued token is the seeded user's: its uid claim holds that uuid, its login
            // username is the user's, and its roles include admin.
            Assert.Equal(TokenServerFactory.User.Uuid.ToString(), token.Claims.Single(c => c.Type == "uid").Value);
            Assert.Equal("alice", token.Claims.Single(c => c.Type == "jst_login_username").Value);
            Assert.Contains(token.Claims, c => c.Type == "role" && c.Value == "admin");
        }

        private async Task<HttpResponseMessage> IssueAsync(string accessToken)
        {
            // The uuid of the user to impersonate is the last path segment.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/token/issue/" + TokenServerFactory.User.Uuid);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return await myClient.SendAsync(request);
        }

        private async Task<string> GetClientTokenAsync(string scope)
        {
            // The client-credentials grant is posted as a form, with the service-tier client's id
            // and secret.
            var response = await myClient.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = "service-tier",
                ["client_secret"] = "change-this-local-secret",
                ["scope"] = scope
            }));
            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
            // On failure the message shows the server's JSON error body.
            Assert.True(response.IsSuccessStatusCode, body.ToString());
            return (string)body["access_token"];
        }
    }
}
