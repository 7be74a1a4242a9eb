/*
 * Drives the token server with HttpClient the way a browser would. SignInAsync follows the
 * accounts page's challenge through the login form and, on success, through the form_post page
 * back to signin-oidc. The factory's client keeps cookies and follows redirects, so later calls to
 * the accounts controller run as the signed-in admin. The grid tests add a record, read it back
 * from a grid endpoint, update it and delete it again. All of this goes to the one accounts
 * service of the shared fixture, so its data outlives each test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IdentityServer.Tests
{
    /// <summary>
    /// Sign-in of an account held by the accounts service (AppSettings AuthenticationType Jet), and the
    /// accounts admin pages that a signed-in admin then uses.
    /// </summary>
    [Collection(TokenServerFactory.Collection)]
    public class AccountsTests
    {
        /// <summary>
        /// Shared by every test class in the collection; xUnit passes in the same instance each
        /// time.
        /// </summary>
        private readonly TokenServerFactory myFactory;

        public AccountsTests(TokenServerFactory factory)
        {
            myFactory = factory;
        }

        [Fact]
        public async Task LoginOfAnAccountServiceUserReturnsToTheAccountsPageAWrongPasswordIsRefusedAndLogoutReturnsToTheRoot()
        {
            // A new client starts with an empty cookie jar, so each test signs in for itself.
            var client = myFactory.CreateClient();
            // A wrong password leaves the client on the login page with an error paragraph. There
            // is no signin-oidc form on that page, so SignInAsync returns the response as it is.
            var refused = await SignInAsync(client, "wrong");
            Assert.Contains("/identity/account/login", refused.RequestMessage.RequestUri.AbsolutePath, System.StringComparison.OrdinalIgnoreCase);
            Assert.Contains("<p id=\"error\">Invalid account.</p>", await refused.Content.ReadAsStringAsync());

            // Same client, right password: the form_post step runs and the final redirect lands on
            // the accounts page.
            var accounts = await SignInAsync(client, TokenServerFactory.Password);
            // The message carries the URI, the status and the body, so a failed sign-in shows
            // where it stopped.
            Assert.True(accounts.StatusCode == HttpStatusCode.OK, accounts.RequestMessage.RequestUri + " " + accounts.StatusCode + " " + await accounts.Content.ReadAsStringAsync());
            Assert.Equal("/identity/accounts", accounts.RequestMessage.RequestUri.AbsolutePath, ignoreCase: true);
            Assert.Contains("Signed in as Alice Admin", await accounts.Content.ReadAsStringAsync());

            // Logout ends at the site root, outside the /identity path base.
            var logout = await client.GetAsync("account/logout");
            Assert.Equal("/", logout.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public async Task AdminAddsUpdatesAndDeletesUsersInTheUsersGrid()
        {
            var client = myFactory.CreateClient();
            await SignInAsync(client, TokenServerFactory.Password);

            // The accounts service gives each new user a fresh uuid, so the test finds its user by
            // username instead.
            await PostAsync(client, "SaveUsersToAdd", new[] { new { FullName = "Bob Builder", EmailAddress = "bob@example.com", Username = "bob", Password = "pw", IsAdmin = false } });
            var bob = (await GridAsync(client, "UsersGrid")).Single(u => (string)u["username"] == "bob");
            Assert.Equal("Bob Builder", (string)bob["fullName"]);

            // The grid row is changed in place and posted back whole, so its other fields keep the
            // values the grid returned.
            bob["fullName"] = "Robert Builder";
            bob["isAdmin"] = true;
            await PostAsync(client, "UpdateUserDetails", bob);
            bob = (await GridAsync(client, "UsersGrid")).Single(u => (string)u["username"] == "bob");
            Assert.Equal("Robert Builder", (string)bob["fullName"]);
            Assert.True((bool)bob["isAdmin"]);

            // DeleteUsers takes an array of grid rows, even for a single user.
            await PostAsync(client, "DeleteUsers", new[] { bob });
            Assert.DoesNotContain(await GridAsync(client, "UsersGrid"), u => (string)u["username"] == "bob");
        }

        [Fact]
        public async Task AdminAddsUpdatesAndDeletesGroupsInTheGroupsGrid()
        {
            var client = myFactory.CreateClient();
            await SignInAsync(client, TokenServerFactory.Password);

            await PostAsync(client, "SaveGroupsToAdd", new[] { new { Name = @"CORP\Finance", IsAdmin = false } });
            // Single() expects this test to be the only one that leaves a group in the shared
            // service.
            var group = (await GridAsync(client, "GroupsGrid")).Single();
            Assert.Equal(@"CORP\Finance", (string)group["name"]);

            group["isAdmin"] = true;
            await PostAsync(client, "UpdateGroupDetails", group);
            Assert.True((bool)(await GridAsync(client, "GroupsGrid")).Single()["isAdmin"]);

            await PostAsync(client, "DeleteGroups", new[] { group });
            // Once its only group is deleted, the grid returns an empty data array.
            Assert.Empty(await GridAsync(client, "GroupsGrid"));
        }

        // Hosted accounts are added by hand (SaveUsersToAdd with a password): only Windows (Active
        // Directory, Windows only) and Office 365 (Microsoft Graph) installations have a directory to search.
        [Fact]
        public async Task DirectorySearchIsRefusedForHostedAccounts()
        {
            var client = myFactory.CreateClient();
            await SignInAsync(client, TokenServerFactory.Password);

            // Hosted accounts have no directory to search, so the server answers 500 and the error
            // body names the exception type.
            var response = await client.PostAsync("accounts/SearchUsers", Json(new { Query = "b", UsersToAdd = new object[0] }));
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("ArgumentOutOfRangeException", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// As a browser: the accounts page's challenge leads to the login form, which is posted with its
        /// antiforgery token; the authorize endpoint's form_post page is posted back to signin-oidc.
        /// </summary>
        private static async Task<HttpResponseMessage> SignInAsync(HttpClient client, string password)
        {
            // Unauthenticated, this request is redirected to the login form; the hidden fields it
            // carries include the antiforgery token.
            var login = await client.GetAsync("accounts");
            var fields = HiddenFields(await login.Content.ReadAsStringAsync(), out string action);
            fields["Username"] = "alice";
            fields["Password"] = password;
            fields["Culture"] = "en-US";
            // The form's action can be relative, so it is resolved against the URI of the login
            // page rather than the client's base address.
            var response = await client.PostAsync(new System.Uri(login.RequestMessage.RequestUri, action), new FormUrlEncodedContent(fields));

            string page = await response.Content.ReadAsStringAsync();
            // A page that refers to signin-oidc is the form_post response; anything else is the
            // login page shown again after a refused sign-in.
            if (!page.Contains("signin-oidc"))
            {
                return response;
            }
            fields = HiddenFields(page, out action);
            // Posting the form_post fields to signin-oidc completes the sign-in, and redirects
            // lead back to the page that raised the challenge.
            return await client.PostAsync(action, new FormUrlEncodedContent(fields));
        }

        private static Dictionary<string, string> HiddenFields(string page, out string action)
        {
            // Takes the action of the first form on the page. It is HTML-decoded because
            // attributes encode & as &amp;, so a query such as a=1&amp;b=2 becomes a=1&b=2.
            action = WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]*action=['\"]([^'\"]*)").Groups[1].Value);
            // Each hidden input's name and value are matched separately, so attribute order does
            // not matter. An input without a value maps to an empty string, and two inputs with
            // the same name make ToDictionary throw.
            return Regex.Matches(page, "<input[^>]*type=['\"]hidden['\"][^>]*>").Select(m => m.Value).ToDictionary(
                input => Regex.Match(input, "name=['\"]([^'\"]*)").Groups[1].Value,
                input => WebUtility.HtmlDecode(Regex.Match(input, "value=['\"]([^'\"]*)").Groups[1].Value));
        }

        private static async Task PostAsync(HttpClient client, string action, object body)
        {
            // Every admin call goes under accounts/. A failing call ends the test with the action
            // name, the status and the body.
            var response = await client.PostAsync("accounts/" + action, Json(body));
            Assert.True(response.IsSuccessStatusCode, action + ": " + response.StatusCode + " " + await response.Content.ReadAsStringAsync());
        }

        private static async Task<JArray> GridAsync(HttpClient client, string grid)
        {
            // Skip 0 with Take 1000 fetches every row in one page; the rows are in the response's
            // data array.
            var response = await client.PostAsync("accounts/" + grid, Json(new { Skip = 0, Take = 1000 }));
            Assert.True(response.IsSuccessStatusCode, grid + ": " + response.StatusCode);
            return (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["data"];
        }

        /// <summary>
        /// JToken.FromObject leaves a JObject as it is, so a row read from a grid can be posted
        /// back in the same form as an anonymous object.
        /// </summary>
        private static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
    }
}
