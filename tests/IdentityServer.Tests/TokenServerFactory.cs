/*
 * Hosts the token server for the tests. TokenServerFactory builds the server from appsettings.xml
 * and starts it on Kestrel at a free loopback port. It then overrides the authority and the
 * accounts service port in memory, so both point at loopback. The accounts service that the server
 * calls is AccountsServiceStandIn, a separate HTTPS app started while the factory is being
 * constructed. That app keeps users, passwords and groups in static collections and answers each
 * API route from them after checking a role in the bearer token. The collection fixture gives
 * every test one factory, which disposes the accounts app after the token server.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BelviDor.Accounts.Shared;
using Telrirex.IdentityServer;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace IdentityServer.Tests
{
    /// <summary>
    /// The token server's Startup with its appsettings.xml on Kestrel at a free loopback port, its
    /// Authority pointed there (it asks itself for the refresh of the accounts pages' user token). The
    /// accounts service of Telrirex.Services is a stand-in at its address on loopback (see AccountsServiceStandIn).
    /// </summary>
    [Xunit.CollectionDefinition(TokenServerFactory.Collection)]
    public class TokenServerCollection : Xunit.ICollectionFixture<TokenServerFactory>
    {
    }

    public class TokenServerFactory : WebApplicationFactory<Startup>
    {
        /// <summary>The test classes share one server (it sets the working directory, and SQLite pools its connection).</summary>
        public const string Collection = "Token server";

        /// <summary>
        /// The seeded user's password. The accounts service's password map and the sign-in tests
        /// both read it from here.
        /// </summary>
        public const string Password = "alice-secret";

        /// <summary>
        /// The one user present from the start: an admin with a single Jet login. The uuid is new
        /// on each test run, and the token tests compare against it.
        /// </summary>
        public static readonly UserModel User = new UserModel
        {
            Uuid = Guid.NewGuid(),
            Profile = new ProfileModel { FullName = "Alice Admin", EmailAddress = "alice@example.com" },
            Logins = new[] { new LoginModel { AuthenticationType = "Jet", Username = "alice" } },
            IsAdmin = true
        };

        /// <summary>
        /// A new temp directory for each run, so runs never share keys or a grants database.
        /// </summary>
        private readonly string myWorkDirectory = Path.Combine(Path.GetTempPath(), "ids-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor, so the accounts app is already listening
        /// when ConfigureWebHost later reads its address.
        /// </summary>
        private readonly WebApplication myAccountsService = AccountsServiceStandIn.Start();
        private readonly int myPort = FreePort();

        public TokenServerFactory()
        {
            // The token server is only built when the first client is created, on this port.
            UseKestrel(myPort);
            // The signing key, data protection keys and the grants database go to ./keys.
            Directory.CreateDirectory(Path.Combine(myWorkDirectory, "keys"));
            // The working directory is process-wide and ./keys resolves against it, which is why
            // all test classes share one factory.
            Directory.SetCurrentDirectory(myWorkDirectory);
        }

        /// <summary>
        /// ConfigureWebHost adds the test overrides on top of this builder; appsettings.xml is
        /// required, so a missing file fails the build.
        /// </summary>
        protected override IWebHostBuilder CreateWebHostBuilder()
        {
            // As Program.BuildWebHost.
            return WebHost.CreateDefaultBuilder()
                .ConfigureAppConfiguration((context, configuration) => configuration.AddXmlFile("appsettings.xml", optional: false))
                .UseStartup<Startup>();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Development environment, with the content root found in the source tree rather than
            // the test output folder.
            builder.UseContentRoot(FindContentRoot()).UseEnvironment("Development");
            // These in-memory values are added after the XML file, so they win over the same keys
            // from appsettings.xml.
            builder.ConfigureAppConfiguration((context, configuration) => configuration.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["AppSettings:Authority"] = $"http://127.0.0.1:{myPort}/",
                ["AppSettings:JetServiceClientProviderOptions:Port"] = new Uri(myAccountsService.Urls.Single()).Port.ToString()
            }));
            // The test client, unlike a browser on 127.0.0.1, sends no Secure cookie over http: the
            // sign-in's correlation and nonce cookies go as the request goes.
            builder.ConfigureTestServices(services => services.Configure<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions>("OpenIdConnect",
                o => o.CorrelationCookie.SecurePolicy = o.NonceCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest));
        }

        /// <summary>A client of the token server below its path base (on Kestrel, ClientOptions is reset to the server's address).</summary>
        public new System.Net.Http.HttpClient CreateClient() =>
            CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri($"http://127.0.0.1:{myPort}/identity/") });

        protected override void Dispose(bool disposing)
        {
            // The token server is disposed first, then the accounts app; Wait blocks until the
            // accounts app has shut down.
            base.Dispose(disposing);
            myAccountsService.DisposeAsync().AsTask().Wait();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so Kestrel can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindContentRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until a directory holds
            // Telrirex.IdentityServer. If none does, Parent turns null at the root and the loop
            // throws.
            while (!Directory.Exists(Path.Combine(directory.FullName, "Telrirex.IdentityServer")))
            {
                directory = directory.Parent;
            }

            return Path.Combine(directory.FullName, "Telrirex.IdentityServer");
        }

        /// <summary>
        /// The accounts service of Telrirex.Services (AccountsApi, BelviDor.Accounts.Wcf) as the accounts client (BelviDor.Accounts.Client) reaches it: https
        /// on loopback with a certificate of the service's serial number, users with their Jet
        /// passwords and groups in memory. As the service, it demands the "idsrv_to_service" role of
        /// the bearer token for the login calls and "admin" for the rest.
        /// </summary>
        private static class AccountsServiceStandIn
        {
            /// <summary>
            /// Static, so every request and every test sees the same data. AnswerAsync locks
            /// myUsers around each answer.
            /// </summary>
            private static readonly List<UserModel> myUsers = new List<UserModel> { User };
            /// <summary>
            /// Passwords are kept by user uuid, apart from the UserModel the service returns.
            /// </summary>
            private static readonly Dictionary<Guid, string> myPasswords = new Dictionary<Guid, string> { [User.Uuid] = Password };
            private static readonly List<GroupModel> myGroups = new List<GroupModel>();

            public static WebApplication Start()
            {
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.Create(request.SubjectName, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
                    DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1), Convert.FromHexString(Telrirex.Services.Shared.ServiceConstants.PrinoRioSslSerialNumber));
                var builder = WebApplication.CreateBuilder();
                // Port 0 again; the real port is read later from app.Urls.
                builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate.CopyWithPrivateKey(rsa))));
                var app = builder.Build();
                // AnswerAsync handles every request. Wait returns only once the app is listening,
                // so Urls already holds the bound address.
                app.Run(AnswerAsync);
                app.StartAsync().Wait();
                return app;
            }

            private static async Task AnswerAsync(HttpContext context)
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                // The API prefix is cut off and the rest split on '/'. For example,
                // users/<uuid>/profile becomes users, <uuid> and profile.
                string[] path = context.Request.Path.Value.Substring("/Jet.Services/AccountsApi/v1.0/".Length).Split('/');
                string bearer = context.Request.Headers.Authorization.ToString();
                // Role claims are read from the token's payload. A request without a Bearer header
                // has no roles and is refused.
                var roles = bearer.StartsWith("Bearer ") ? new JwtSecurityToken(bearer.Substring(7)).Claims.Where(c => c.Type == "role").Select(c => c.Value) : new string[0];
                // validate, validatelogin and getroles need idsrv_to_service; every other route
                // needs admin.
                if (!roles.Contains(path[0] == "validate" || path[0] == "validatelogin" || path[0] == "getroles" ? "idsrv_to_service" : "admin"))
                {
                    context.Response.StatusCode = 403;
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(new Error { DefaultMessage = "Access is denied." }));
                    return;
                }
                // Kestrel can run requests at once; one lock around Answer covers the users, the
                // passwords and the groups.
                lock (myUsers)
                {
                    // Routes that return null are written as the JSON literal null.
                    body = JsonConvert.SerializeObject(Answer(context.Request.Method, path, body));
                }
                await context.Response.WriteAsync(body);
            }

            private static object Answer(string method, string[] path, string body)
            {
                T Body<T>() => JsonConvert.DeserializeObject<T>(body);
                // A uuid in the second segment is swapped for {id}, so PUT users/<uuid>/role
                // matches the case label. Without one, id is Guid.Empty and both lookups below
                // give null.
                Guid id = path.Length > 1 && Guid.TryParse(path[1], out Guid parsed) ? parsed : Guid.Empty;
                if (id != Guid.Empty) path[1] = "{id}";
                UserModel user = myUsers.FirstOrDefault(u => u.Uuid == id);
                GroupModel group = myGroups.FirstOrDefault(g => g.Uuid == id);
                switch (method + " " + string.Join("/", path))
                {
                    case "GET users/{id}":
                        return new Response<UserModel> { Data = user };
                    case "GET users":
                        return new Response<PageModel<UserModel>> { Data = new PageModel<UserModel> { Items = myUsers.ToArray() } };
                    case "POST users":
                        // Each provision model becomes a user with a new uuid and one login of its
                        // default type and username, and its password is stored under that uuid.
                        foreach (var add in Body<UserProvisionModel[]>())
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
                        // Returns the number of users removed.
                        return myUsers.RemoveAll(u => Body<Guid[]>().Contains(u.Uuid));
                    case "PUT users/{id}/profile":
                        // The assignment's value, the new profile, is what gets returned.
                        return user.Profile = Body<ProfileModel>();
                    case "PUT users/{id}/role":
                        return user.IsAdmin = Body<RoleModel>().IsAdmin;
                    case "GET groups":
                        return new Response<PageModel<GroupModel>> { Data = new PageModel<GroupModel> { Items = myGroups.ToArray() } };
                    case "POST groups":
                        myGroups.AddRange(Body<GroupProvisionModel[]>().Select(g => new GroupModel { Uuid = Guid.NewGuid(), Name = g.Name, IsAdmin = g.IsAdmin }));
                        return null;
                    case "DELETE groups":
                        return myGroups.RemoveAll(g => Body<Guid[]>().Contains(g.Uuid));
                    case "PUT groups/{id}/role":
                        return group.IsAdmin = Body<RoleModel>().IsAdmin;
                    case "POST validatelogin":
                        // As UserService.ValidateLogin: the user of that Jet login, if the password matches.
                        var credentials = Body<CredentialsValidationRequestModel>();
                        user = Find("Jet", credentials.Username);
                        // Every user has a password entry, since the seeded user and each added
                        // user get one.
                        bool valid = user != null && myPasswords[user.Uuid] == credentials.Password;
                        return new Response<CredentialsValidationResponseModel> { Data = new CredentialsValidationResponseModel { CredentialsAreValid = valid, UserModel = valid ? user : null } };
                    case "POST validate":
                        // A known login is a JST user; an unknown one would need a JST group, which Jet logins have none of.
                        var provision = Body<UserValidationRequestModel>().UserProvisionModel;
                        // Looks the user up by the login type and username from the provision
                        // model.
                        user = Find(provision.DefaultLoginType, provision.DefaultUsername);
                        return new Response<UserValidationModel> { Data = new UserValidationModel { IsJstUser = user != null, UserModel = user } };
                    case "POST getroles":
                        var roles = Body<UserRolesRequestModel>();
                        // Admin if the user's own flag is set, or if any admin group's name is
                        // among the groups of the user's login. Single throws for an unknown uuid.
                        bool isAdmin = myUsers.Single(u => u.Uuid == roles.Uuid).IsAdmin || myGroups.Any(g => g.IsAdmin && roles.DefaultLoginGroups.Contains(g.Name));
                        return new Response<UserRolesResponseModel> { Data = new UserRolesResponseModel { Uuid = roles.Uuid, IsAdmin = isAdmin } };
                    default:
                        // An unmatched route throws, and the request fails with a server error.
                        throw new NotSupportedException(method + " " + string.Join("/", path));
                }
            }

            /// <summary>
            /// Login type and username must both match exactly, with case sensitivity.
            /// </summary>
            private static UserModel Find(string loginType, string username) =>
                myUsers.FirstOrDefault(u => u.Logins.Any(l => l.AuthenticationType == loginType && l.Username == username));
        }
    }
}
