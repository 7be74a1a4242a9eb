using System;
using System.IO;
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
    /// folder; the accounts service answers with one user.
    /// </summary>
    public class TokenServerFactory : WebApplicationFactory<Startup>
    {
        public static readonly Uri Authority = new Uri("http://127.0.0.1:5005/identity/");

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
                services.Configure<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions>("OpenIdConnect", o => o.BackchannelHttpHandler = Server.CreateHandler());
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

        private class AccountServiceStandIn : IJetAccountServiceClientProvider, IHttpClient
        {
            public Task<AccountServiceClient> GetAccountServiceClientAsync() => GetServiceToServiceAccountServiceClientAsync();

            public Task<AccountServiceClient> GetServiceToServiceAccountServiceClientAsync() =>
                Task.FromResult(new AccountServiceClient(this, new WebQueryProvider()));

            public Task<TResult> ExecuteAsync<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer) =>
                Task.FromResult((TResult)(object)new Response<UserModel> { Data = query.BuildUrl().EndsWith(User.Uuid.ToString()) ? User : null });

            public TResult Execute<TResult>(IWebQuery<TResult> query, IErrorHandler errorHandler, IMessageLocalizer localizer) => throw new NotSupportedException();

            public void Execute(IWebQuery query, IErrorHandler errorHandler, IMessageLocalizer localizer) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}
