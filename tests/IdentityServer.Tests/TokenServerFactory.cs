using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Shared;
using BelviDor.Shared.Client;
using Telrirex.IdentityServer;
using Telrirex.IdentityServer.Services;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace IdentityServer.Tests
{
    /// <summary>
    /// The token server's Startup with its appsettings.xml, in a test host answering as the
    /// Authority of that file. DPAPI key protection is Windows only, so keys stay plain in a temp
    /// folder; the accounts service is a stand-in holding its users and groups in memory.
    /// </summary>
    [Xunit.CollectionDefinition(TokenServerFactory.Collection)]
    public class TokenServerCollection : Xunit.ICollectionFixture<TokenServerFactory>
    {
    }

    public class TokenServerFactory : WebApplicationFactory<Startup>
    {
        public static readonly Uri Authority = new Uri("http://127.0.0.1:5005/identity/");

        /// <summary>The test classes share one server (it sets the working directory, and SQLite pools its connection).</summary>
        public const string Collection = "Token server";

        public const string Password = "alice-secret";

        public static readonly UserModel User = new UserModel
        {
            Uuid = Guid.NewGuid(),
            Profile = new ProfileModel { FullName = "Alice Admin", EmailAddress = "alice@example.com" },
            Logins = new[] { new LoginModel { AuthenticationType = "Jet", Username = "alice" } },
            IsAdmin = true
        };

        private readonly string myWorkDirectory = Path.Combine(Path.GetTempPath(), "ids-tests-" + Guid.NewGuid().ToString("N"));

        public TokenServerFactory()
        {
            ClientOptions.BaseAddress = Authority;
            // The signing key and the grants database go to ./keys.
            Directory.CreateDirectory(Path.Combine(myWorkDirectory, "keys"));
            Directory.SetCurrentDirectory(myWorkDirectory);
        }

        protected override IWebHostBuilder CreateWebHostBuilder()
        {
            // As Program.BuildWebHost.
            return WebHost.CreateDefaultBuilder()
                .ConfigureAppConfiguration((context, configuration) => configuration.AddXmlFile("appsettings.xml", optional: false))
                .UseStartup<Startup>();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseContentRoot(FindContentRoot()).UseEnvironment("Development");
            builder.ConfigureTestServices(services =>
            {
                services.RemoveAll<IConfigureOptions<KeyManagementOptions>>();
                services.AddDataProtection().SetApplicationName("IdentityServer")
                    .PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(myWorkDirectory, "dataprotection")));
                // The bearer and sign-in handlers read the discovery document from this test server.
                services.Configure<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme, o => o.BackchannelHttpHandler = Server.CreateHandler());
                // The test client, unlike a browser on 127.0.0.1, sends no Secure cookie over http: the
                // sign-in's correlation and nonce cookies go as the request goes.
                services.Configure<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions>("OpenIdConnect", o =>
                {
                    o.BackchannelHttpHandler = Server.CreateHandler();
                    o.CorrelationCookie.SecurePolicy = o.NonceCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.SameAsRequest;
                });
                services.AddSingleton<IJetAccountServiceClientProvider>(new AccountServiceStandIn());
            });
        }

        private static string FindContentRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "050_TelrirexIdentityServer")))
            {
                directory = directory.Parent;
            }

            return Path.Combine(directory.FullName, "050_TelrirexIdentityServer");
        }

        /// <summary>
        /// The accounts service (020) as the accounts client (016) sees it: users with their Jet
        /// passwords and groups in memory, answering each query from its method, path and body.
        /// </summary>
        private class AccountServiceStandIn : IJetAccountServiceClientProvider, IHttpClient
        {
            private readonly List<UserModel> myUsers = new List<UserModel> { User };
            private readonly Dictionary<Guid, string> myPasswords = new Dictionary<Guid, string> { [User.Uuid] = Password };
            private readonly List<GroupModel> myGroups = new List<GroupModel>();

            public Task<AccountServiceClient> GetAccountServiceClientAsync() => GetServiceToServiceAccountServiceClientAsync();

            public Task<AccountServiceClient> GetServiceToServiceAccountServiceClientAsync() =>
                Task.FromResult(new AccountServiceClient(this, new WebQueryProvider()));

            public Task<TResult> ExecuteAsync<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer) =>
                Task.FromResult(Execute(query, errorHandler, localizer));

            public TResult Execute<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer) => (TResult)Answer(query);

            public void Execute(IWebQuery query, IErrorHandler errorHandler, IMessageLocalizer localizer) => Answer(query);

            private object Answer(IWebQuery query)
            {
                string[] path = query.BuildUrl().Split('/');
                Guid id = path.Length > 1 && Guid.TryParse(path[1], out Guid parsed) ? parsed : Guid.Empty;
                if (id != Guid.Empty) path[1] = "{id}";
                UserModel user = myUsers.FirstOrDefault(u => u.Uuid == id);
                GroupModel group = myGroups.FirstOrDefault(g => g.Uuid == id);
                switch (query.Method.Method + " " + string.Join("/", path))
                {
                    case "GET users/{id}":
                        return new Response<UserModel> { Data = user };
                    case "GET users":
                        return new Response<PageModel<UserModel>> { Data = new PageModel<UserModel> { Items = myUsers.ToArray() } };
                    case "POST users":
                        foreach (var add in (UserProvisionModel[])query.Body)
                        {
                            var added = new UserModel
                            {
                                Uuid = Guid.NewGuid(), IsAdmin = add.IsAdmin,
                                Profile = new ProfileModel { FullName = add.FullName, EmailAddress = add.EmailAddress },
                                Logins = new[] { new LoginModel { AuthenticationType = add.DefaultLoginType, Username = add.DefaultUsername } }
                            };
                            myUsers.Add(added);
                            myPasswords[added.Uuid] = add.Password;
                        }
                        return null;
                    case "DELETE users":
                        return myUsers.RemoveAll(u => ((Guid[])query.Body).Contains(u.Uuid));
                    case "PUT users/{id}/profile":
                        return user.Profile = (ProfileModel)query.Body;
                    case "PUT users/{id}/role":
                        return user.IsAdmin = ((RoleModel)query.Body).IsAdmin;
                    case "GET groups":
                        return new Response<PageModel<GroupModel>> { Data = new PageModel<GroupModel> { Items = myGroups.ToArray() } };
                    case "POST groups":
                        myGroups.AddRange(((GroupProvisionModel[])query.Body).Select(g => new GroupModel { Uuid = Guid.NewGuid(), Name = g.Name, IsAdmin = g.IsAdmin }));
                        return null;
                    case "DELETE groups":
                        return myGroups.RemoveAll(g => ((Guid[])query.Body).Contains(g.Uuid));
                    case "PUT groups/{id}/role":
                        return group.IsAdmin = ((RoleModel)query.Body).IsAdmin;
                    case "POST validatelogin":
                        // As UserService.ValidateLogin: the user of that Jet login, if the password matches.
                        var credentials = (CredentialsValidationRequestModel)query.Body;
                        user = Find("Jet", credentials.Username);
                        bool valid = user != null && myPasswords[user.Uuid] == credentials.Password;
                        return new Response<CredentialsValidationResponseModel> { Data = new CredentialsValidationResponseModel { CredentialsAreValid = valid, UserModel = valid ? user : null } };
                    case "POST validate":
                        // A known login is a JST user; an unknown one would need a JST group, which Jet logins have none of.
                        var provision = ((UserValidationRequestModel)query.Body).UserProvisionModel;
                        user = Find(provision.DefaultLoginType, provision.DefaultUsername);
                        return new Response<UserValidationModel> { Data = new UserValidationModel { IsJstUser = user != null, UserModel = user } };
                    case "POST getroles":
                        var roles = (UserRolesRequestModel)query.Body;
                        bool isAdmin = myUsers.Single(u => u.Uuid == roles.Uuid).IsAdmin || myGroups.Any(g => g.IsAdmin && roles.DefaultLoginGroups.Contains(g.Name));
                        return new Response<UserRolesResponseModel> { Data = new UserRolesResponseModel { Uuid = roles.Uuid, IsAdmin = isAdmin } };
                    default:
                        throw new NotSupportedException(query.Method + " " + query.Url);
                }
            }

            private UserModel Find(string loginType, string username) =>
                myUsers.FirstOrDefault(u => u.Logins.Any(l => l.AuthenticationType == loginType && l.Username == username));

            public void Dispose()
            {
            }
        }
    }
}
