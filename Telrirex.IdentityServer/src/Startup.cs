/*
 * Configures the identity server's services and its request pipeline. ConfigureServices registers
 * MVC with culture, security-header and exception filters, session, data protection keys and
 * IdentityServer. IdentityServer gets in-memory clients and resources, an SQLite grant store and a
 * persisted signing key, plus JWT bearer and OpenID Connect sign-in, an impersonation policy and
 * the domain search and token services. Configure then builds the pipeline in a fixed order: path
 * base, error handling, grant database creation, static files, session, authentication,
 * IdentityServer and MVC. In production the constructor first runs the Microsoft Graph client
 * secret through ClientSecretHelper, and the ./keys folder under the working directory holds keys
 * and grants together.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using IdentityServer4.EntityFramework.DbContexts;
using IdentityServer4.Validation;
using Telrirex.IdentityServer.Authorization;
using Telrirex.IdentityServer.Configuration;
using Telrirex.IdentityServer.DomainManagement;
using Telrirex.IdentityServer.Extensions;
using Telrirex.IdentityServer.FilterAttributes;
using Telrirex.IdentityServer.Options;
using Telrirex.IdentityServer.Services;
using Telrirex.IdentityServer.TokenManagement;
using Telrirex.Services.Client.ServiceClientProviders;
using GartaDex.DomainManagement;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Telrirex.IdentityServer
{
    public class Startup
    {
        /// <summary>
        /// Runs before ConfigureServices, so in production the Graph client secret is already
        /// rewritten in Configuration before services bound from configuration first read it.
        /// </summary>
        public Startup(IConfiguration configuration, IHostingEnvironment env, ILogger<Startup> logger, ILoggerFactory logFactory)
        {
            Configuration = configuration;
            HostingEnvironment = env;
            Logger = logger;

            // The property is static with a private setter. Each constructed Startup overwrites
            // it, and it can be read without a Startup instance.
            LoggerFactory = logFactory;

            if (env.IsProduction())
            {
                ProtectSecrets();
            }
        }

        public IConfiguration Configuration { get; }

        public IHostingEnvironment HostingEnvironment { get; }

        public ILogger<Startup> Logger { get; }

        public static ILoggerFactory LoggerFactory { get; private set; }

        // This method gets called by the runtime. Use this method to add services to the container
        public void ConfigureServices(IServiceCollection services)
        {
            // Remove the default claim mapping of SOMETHING --> name where SOMETHING is our JwtSecurityTokenHandler propoerty name claim type
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
            // The sign-in and bearer handlers of ASP.NET Core 8+ read tokens with this handler instead.
            Microsoft.IdentityModel.JsonWebTokens.JsonWebTokenHandler.DefaultInboundClaimTypeMap.Clear();

            services.AddMvc(options =>
            {
                // UseMvcWithDefaultRoute below needs the pre-3.0 routing.
                options.EnableEndpointRouting = false;
                // These are global filters, so each one runs for every MVC action as well as any
                // filters set on individual controllers.
                options.Filters.Add<CultureFilterAttribute>();
                options.Filters.Add<SecurityHeadersFilterAttribute>();

                // Ensures all MVC exceptions are recorded
                options.Filters.Add<Telrirex.IdentityServer.Configuration.ExceptionFilter>();
            });

            services.AddMemoryCache();

            // Data protection keys are kept under ./keys. On Windows they are encrypted with DPAPI,
            // so they only work with the same machine or account; elsewhere (no DPAPI) they stay as
            // ASP.NET Core keeps them by default.
            var dataProtection = services.AddDataProtection()
                .SetApplicationName("IdentityServer")
                .PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "keys")));
            if (OperatingSystem.IsWindows())
            {
                dataProtection.ProtectKeysWithDpapi();
            }

            services.AddSession(options =>
            {
                // The idle timeout is set in minutes from configuration. When it lapses, the
                // session is gone, including the refresh token saved by OnTokenResponseReceived.
                options.IdleTimeout = TimeSpan.FromMinutes(Configuration.GetSessionTimeoutMinutes());
            });

            services.AddIdentityServer(
                options =>
                {
                    // See https://identityserver4.readthedocs.io/en/release/topics/signin.html#federated-sign-out
                    options.Authentication.CookieSlidingExpiration = true;

                    // IdentityServer's errors (unknown client, bad request) go to the error page
                    // that the exception handler below uses too.
                    options.UserInteraction.ErrorUrl = "/Error";

                    // With all four event kinds off, IdentityServer raises no success, failure,
                    // error or information events to any event sink.
                    options.Events.RaiseSuccessEvents = false;
                    options.Events.RaiseFailureEvents = false;
                    options.Events.RaiseErrorEvents = false;
                    options.Events.RaiseInformationEvents = false;

                    // These entries are added to the discovery document. IdentityServer turns the
                    // leading "~/" into the server's base URL, which includes the /identity path
                    // base.
                    options.Discovery.CustomEntries.Add("domain_search", "~/api/search/search");
                    options.Discovery.CustomEntries.Add("impersonate_endpoint", "~/api/token/issue");
                })
                .AddInMemoryClients(Telrirex.IdentityServer.Configuration.Clients.GetClients(Configuration))
                .AddInMemoryApiResources(Telrirex.IdentityServer.Configuration.Resources.GetApiResources())
                .AddInMemoryIdentityResources(Telrirex.IdentityServer.Configuration.Resources.GetIdentityResources())
                .AddClientConfigurationValidator<DefaultClientConfigurationValidator>()
                .AddJwtBearerClientAuthentication()
                .AddAppAuthRedirectUriValidator()
                .AddOperationalStore(options =>
                {
                    // The grant database shares the ./keys folder, relative to the working
                    // directory, with the signing key and the data protection keys.
                    // EnsurePersistedGrantDbContextCreated creates it, and EnableTokenCleanup has
                    // expired grants removed periodically.
                    options.ConfigureDbContext = builder => builder.UseSqlite(@"Data Source=./keys/PersistedGrants.db");

                    options.EnableTokenCleanup = true;
                })
                .AddProfileService<CustomProfileService>()
                .AddDeveloperSigningCredential(
                    persistKey: true,
                    filename: Path.Combine(Environment.CurrentDirectory, "keys", "signingkey.rsa"));

            services.AddExternalIdentityProviders(
                Configuration,
                HostingEnvironment,
                Logger);

            services.AddAuthentication()
                .AddJwtBearer(jwt =>
                {
                    // This is plain concatenation, so AppSettings:Authority must end with a slash:
                    // "base/" gives "base/identity", but "base" gives "baseidentity".
                    jwt.Authority = Configuration["AppSettings:Authority"] + "identity";
                    jwt.RequireHttpsMetadata = false;
                    jwt.TokenValidationParameters.ValidateAudience = true;
                    // audience is the token's set of audiences, so Contains is a membership test.
                    // A token passes if any of its audiences is exactly identity-server.
                    jwt.TokenValidationParameters.AudienceValidator = (audience, token, parameters) => audience.Contains("identity-server");
                })
                .AddOpenIdConnect("OpenIdConnect", options =>
                {
                    //// This is hardcoded instead of from configuration to ensure it never changes
                    //// and it always matches the clientid in our database.
                    options.ClientId = "26E5AB0A-96A2-4C1E-B239-AA58CC686007";

                    options.Authority = Configuration["AppSettings:Authority"] + "identity";

                    // enable swapping out the code for a token
                    options.ResponseType = "code";

                    // With these types, User.Identity.Name comes from the jst_login_username
                    // claim, and role checks use the role claim.
                    options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                    {
                        NameClaimType = "jst_login_username",
                        RoleClaimType = "role",
                    };

                    // offline_access requests a refresh token, which OnTokenResponseReceived then
                    // keeps in session.
                    options.Scope.Add("offline_access");

                    options.Events = new OpenIdConnectEvents
                    {
                        OnTokenResponseReceived = OnTokenResponseReceived
                    };
                });

            services.AddAuthorization(options =>
            {
                // A request can pass only if it was authenticated by the Bearer scheme. The
                // ScopeRequirement for api-ids-impersonate must also be met by a registered
                // authorization handler.
                options.AddPolicy(name: "ImpersonateUserPolicy", configurePolicy: policy =>
                {
                    policy.Requirements.Add(new ScopeRequirement("api-ids-impersonate"));
                    policy.RequireAuthenticatedUser();
                    policy.AddAuthenticationSchemes("Bearer");
                });
            });

            services.AddTransient<Telrirex.IdentityServer.DomainManagement.MicrosoftGraphSearcher>();
            services.AddTransient<JetActiveDirectorySearcher>();
            // A singleton, so one handler instance serves every authorization check.
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, ImpersonateHandler>();
            services.AddHttpContextAccessor();
            services.AddTransient<IDomainSearcherFactory, DomainSearcherFactory>();

            services.AddTransient<IJetAccountServiceClientProvider, JetAccountServiceClientProvider>();

            services.AddTransient<IJetServiceClientJwtIssuer, JetServiceClientJwtIssuer>();

            services.AddTransient<IClaimsResolverFactory, ClaimsResolverFactory>();

            services.AddTransient<DomainManagement.ILoginDirector, DomainManagement.LoginDirector>();

            services.AddTransient<IUserTokenServiceClientProviderConfiguration, IdentityServerUserTokenConfiguration>();
            services.AddTransient<JetServiceClientProviderOptions>();
            // The options type is also bound from AppSettings:JetServiceClientProviderOptions.
            // Consumers of IOptions<JetServiceClientProviderOptions> get the configured values,
            // while a directly injected instance keeps its defaults.
            services.Configure<JetServiceClientProviderOptions>(Configuration.GetSection("AppSettings:JetServiceClientProviderOptions"));

            services.AddTransient<TokenManagerOptions>();
            // Bound from the whole AppSettings section, so TokenManager's keys such as Tenant and
            // MicrosoftGraphClientSecret sit directly under AppSettings. That is the same key
            // ProtectSecrets rewrites.
            services.Configure<TokenManagerOptions>(Configuration.GetSection("AppSettings"));

            // A single instance for the app; its token cache is static in any case.
            services.AddSingleton<ITokenManager, TokenManager>();
        }

        /// <summary>
        /// Runs after the authorization code is exchanged. Session middleware comes before
        /// authentication in Configure, so Session is available here to store the refresh token
        /// under refresh_token.
        /// </summary>
        private System.Threading.Tasks.Task OnTokenResponseReceived(TokenResponseReceivedContext arg)
        {
            string refreshToken = arg.TokenEndpointResponse.RefreshToken;
            arg.HttpContext.Session.SetString("refresh_token", refreshToken);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // The server runs below the hub as "identity" (Authority + "identity"); IIS gives that
            // path base, and this gives it on Kestrel. Under IIS the path no longer starts with it.
            app.UsePathBase("/identity");

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, unhandled exceptions re-execute the request on /Error
                // instead of showing exception details.
                app.UseExceptionHandler("/Error");
            }

            // Runs once while the pipeline is being built, before any request, so the grant tables
            // exist before IdentityServer stores its first grant.
            EnsurePersistedGrantDbContextCreated(app: app);

            app.UseStaticFiles();

            // Must come before UseAuthentication, because the OpenID Connect callback handled
            // there writes to session.
            app.UseSession();

            app.UseAuthentication();

            // Mandatory - Must be after authentication is registered first
            app.UseIdentityServer();

            // Register MVC - enabling MVC controllers
            app.UseMvcWithDefaultRoute();
        }

        /// <summary>
        /// A secret that TryLocalMachineUnprotect can't handle goes through TryLocalMachineProtect,
        /// is saved back to appsettings.xml and is replaced in the in-memory configuration. Once
        /// that is saved, later starts pass the first check and skip the write.
        /// </summary>
        private void ProtectSecrets()
        {
            string microsoftGraphClientSecret = Configuration["AppSettings:MicrosoftGraphClientSecret"];

            if (!ClientSecretHelper.TryLocalMachineUnprotect(microsoftGraphClientSecret, out string _))
            {
                ClientSecretHelper.TryLocalMachineProtect(microsoftGraphClientSecret, out microsoftGraphClientSecret);

                AppSettingsWriter configWriter = new AppSettingsWriter(HostingEnvironment);
                configWriter.SaveMicrosoftGraphClientSecret(microsoftGraphClientSecret);

                Configuration["AppSettings:MicrosoftGraphClientSecret"] = microsoftGraphClientSecret;
            }
        }

        /// <summary>
        /// A scope is created because PersistedGrantDbContext is a scoped service. EnsureCreated
        /// builds the schema only when the database is missing, and it applies no migrations.
        /// </summary>
        private void EnsurePersistedGrantDbContextCreated(IApplicationBuilder app)
        {
            using (var serviceScope = app.ApplicationServices.GetService<IServiceScopeFactory>().CreateScope())
            {
                PersistedGrantDbContext persistedGrantDbContext = serviceScope.ServiceProvider.GetRequiredService<PersistedGrantDbContext>();
                persistedGrantDbContext.Database.EnsureCreated();
            }
        }
    }
}
