using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Backend.Tests.BelviDor;
using GartaDex;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;
using Telrirex.Services;
using Xunit;

namespace Backend.Tests.ServicesClientPart
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, so tests that share
    /// ServiceSettings.config do not run in parallel.
    /// </summary>
    [Collection("ServiceSettings.config")]
    public class ServicesClientTests
    {
        /// <summary>
        /// Builds an unsigned token (no signing credentials) with issuer "test", audience "jst",
        /// the given subject and a "Finance" group claim. It is valid from one minute ago, so it is
        /// not rejected as not yet valid, until the given number of minutes ahead.
        /// </summary>
        private static string Jwt(string subject, int minutes) =>
            new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("test", "jst",
                new[] { new System.Security.Claims.Claim("sub", subject), new System.Security.Claims.Claim(JetClaimTypes.Group, "Finance") },
                DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(minutes)));

        /// <summary>
        /// Port is settable so a test can set it to an invalid value. SessionId is a new Guid for
        /// each configuration instance.
        /// </summary>
        private class BearerConfiguration : IBearerTokenServiceClientProviderConfiguration
        {
            public string Host => "127.0.0.1";
            public int Port { get; set; } = 8443;
            public Guid SessionId { get; } = Guid.NewGuid();
            public Func<string> GetAccessToken { get; set; }
        }

        // The service hosts use https (a certificate on the port); here Telrirex.Services' own host builder serves the
        // service on http, addressed as the Telrirex.Services.Client providers address it (with a trailing slash).
        private static ServiceHost Host<TService, TContract>(out EndpointAddress address) where TService : TContract
        {
            // A fresh free port for each host keeps tests from colliding. The trailing slash
            // matters because the endpoint name is appended to this base.
            var baseAddress = $"http://127.0.0.1:{AccountServiceClientTests.FreePort()}/Jet.Services/{typeof(TService).Name}/";
            // The contract's endpoint is keyed "v1.0", which becomes the relative address "v1.0/"
            // under the base address; the address built below must match it.
            var host = new ServiceHostBuilder<TService>(new[] { new Uri(baseAddress) }).ConfigureContract<TContract>(c => c["v1.0"] = new BasicHttpBinding()).Build();
            // The host is opened before returning, so the caller only has to dispose it.
            host.Open();
            address = new EndpointAddress(baseAddress + "v1.0/");
            return host;
        }

        // Without SQL Server the connection test answers its fault, and a call for a user finds no signed-in user (Mono's
        // WCF has no authentication). Both pass the service's version check only with the client's contract headers.
        [Fact]
        public void The_system_service_answers_the_client_with_its_faults_wrapped_and_the_tier_marked_unreachable()
        {
            var configuration = new BearerConfiguration { GetAccessToken = () => Jwt("alice", 30) };
            var host = Host<SystemService, ISystemService>(out var address);
            using (host)
            {
                // The client sends two headers with each call: the configuration's session Guid
                // under "sessionIdentifier", and the bearer token from GetAccessToken.
                var client = new SystemServiceClient(new IMessageHeaderProvider[]
                {
                    new GenericMessageHeaderProvider<Guid>("sessionIdentifier", configuration.SessionId),
                    new BearerTokenMessageHeaderProvider(configuration)
                }, new BasicHttpBinding(), address);

                // The client wraps service faults in BelroTiaException; the typed FaultException
                // is kept as its InnerException, as the assertions below check.
                var connection = Assert.Throws<BelroTiaException>(() => client.TestServiceConnection());
                var user = Assert.Throws<BelroTiaException>(() => client.GetCeipInfo());

                Assert.IsType<FaultException<TestConnectionFault>>(connection.InnerException);
                Assert.IsType<FaultException<ExpiredLoginFault>>(user.InnerException);
                // ServiceTierInfo.Instance is a process-wide singleton, so the failed connection
                // test leaves CanConnect false for anything that reads it afterwards.
                Assert.False(ServiceTierInfo.Instance.CanConnect);
            }
        }

        [Fact]
        public void Activation_without_a_code_here_or_on_the_service_is_refused_with_its_fault()
        {
            var host = Host<ActivationServiceProxy, IActivationServiceProxy>(out var address);
            using (host)
            {
                // An empty header-provider array: the call goes out with no session or token
                // headers.
                var client = new ActivationServiceProxyClient(new IMessageHeaderProvider[0], new BasicHttpBinding(), address);

                // The request for Guid.Empty is serialized with ToString and wrapped in a
                // LicenseInfo before being sent.
                var error = Assert.Throws<BelroTiaException>(() => client.GetLicenseInfo(new LicenseInfo(new LicenseInfoRequest(Guid.Empty).ToString())));

                Assert.IsType<FaultException<NoActivationCodeFault>>(error.InnerException);
            }
        }

        [Fact]
        public void Unreachable_service_gives_a_BelroTia_error_and_an_aborted_client()
        {
            // Nothing listens on the newly found free port, so the call fails at the transport
            // level. The 10-second SendTimeout bounds how long that can take.
            var client = new SystemServiceClient(new IMessageHeaderProvider[0], new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10) },
                new EndpointAddress($"http://127.0.0.1:{AccountServiceClientTests.FreePort()}/Jet.Services/SystemService/v1.0/"));

            var error = Assert.Throws<BelroTiaException>(() => client.TestServiceConnection());

            Assert.IsAssignableFrom<CommunicationException>(error.InnerException);
            // Closed is the state a WCF client reaches after Abort, so a client left in this state
            // is not reused in a faulted state.
            Assert.Equal(CommunicationState.Closed, client.State);
        }

        [Fact]
        public void Providers_address_https_endpoints_under_their_relative_url_and_refuse_a_bad_port()
        {
            var configuration = new BearerConfiguration { GetAccessToken = () => Jwt("alice", 30) };

            using (var client = new OAuthServiceClientProvider(configuration).GetSystemServiceClient())
                Assert.Equal("https://127.0.0.1:8443/Jet.Services/SystemService/v1.0/", client.Endpoint.Address.Uri.ToString());

            // With Port set to 0, building any client from this configuration is expected to throw
            // ArgumentOutOfRangeException.
            configuration.Port = 0;
            Assert.Throws<ArgumentOutOfRangeException>(() => new OAuthServiceClientProvider(configuration).GetReportServiceClient());
        }

        /// <summary>
        /// Stands for the token server (Telrirex.IdentityServer) on 127.0.0.1: discovery, token endpoint and the impersonation API.
        /// </summary>
        private sealed class TokenServer : IDisposable
        {
            /// <summary>
            /// One listener on a free port; a single background thread serves its requests one at a
            /// time.
            /// </summary>
            private readonly HttpListener myListener = new HttpListener();
            public string HubUri { get; }
            /// <summary>
            /// When null, the issue endpoint answers with a success body and a token. Set it to a
            /// body and that body is answered with status 400 instead.
            /// </summary>
            public string IssueAnswer = null;
            /// <summary>
            /// Counts only the issue requests that carried the expected bearer token;
            /// LastTokenRequest keeps the form body of the latest token request.
            /// </summary>
            public int IssueCalls;
            public string LastTokenRequest;

            public TokenServer()
            {
                HubUri = $"http://127.0.0.1:{AccountServiceClientTests.FreePort()}/";
                myListener.Prefixes.Add(HubUri);
                myListener.Start();
                // A background thread does not keep the test process alive if the server is never
                // disposed.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (myListener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener; the catch ends the
                    // serving thread.
                    try { context = myListener.GetContext(); } catch { return; }
                    var authority = HubUri + "identity";
                    var path = context.Request.Url.AbsolutePath;
                    var status = 200;
                    string body;
                    // Paths are matched by their endings, so the discovery request is answered
                    // under any prefix.
                    if (path.EndsWith("/.well-known/openid-configuration"))
                        body = $"{{\"issuer\":\"{authority}\",\"jwks_uri\":\"{authority}/jwks\",\"token_endpoint\":\"{authority}/connect/token\"}}";
                    else if (path.EndsWith("/jwks"))
                        body = "{\"keys\":[]}";
                    else if (path.EndsWith("/connect/token"))
                    {
                        LastTokenRequest = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // A refresh grant gets a real JWT for "bob" and a new refresh token
                        // "rotated". Any other grant, such as client credentials, gets the opaque
                        // "client-token", valid for 3600 seconds.
                        body = LastTokenRequest.Contains("grant_type=refresh_token")
                            ? $"{{\"access_token\":\"{Jwt("bob", 30)}\",\"refresh_token\":\"rotated\",\"token_type\":\"Bearer\",\"expires_in\":1800}}"
                            : "{\"access_token\":\"client-token\",\"token_type\":\"Bearer\",\"expires_in\":3600}";
                    }
                    else if (path.StartsWith("/identity/api/token/issue/") && context.Request.Headers["Authorization"] == "Bearer client-token")
                    {
                        IssueCalls++;
                        // The user id is the last path segment, e.g.
                        // "/identity/api/token/issue/7b1c" yields a token with subject "7b1c".
                        body = IssueAnswer ?? $"{{\"error\":false,\"errorMessage\":\"\",\"token\":\"{Jwt(path.Substring(path.LastIndexOf('/') + 1), 30)}\"}}";
                        status = IssueAnswer == null ? 200 : 400;
                    }
                    else
                    {
                        body = "{}";
                        status = 404;
                    }

                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it and frees the context before the loop waits
                    // for the next request.
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Closing the listener makes IsListening false and wakes the blocked GetContext with
            /// an exception.
            /// </summary>
            public void Dispose() => myListener.Close();
        }

        private class ImpersonationConfiguration : IClientCredentialsConfiguration
        {
            /// <summary>
            /// These client-credentials values are what the token server sees in the form body; the
            /// space in the scope is sent form-encoded.
            /// </summary>
            public string ClientId => "scheduler";
            public string JetHubUri { get; set; }
            public string ClientSecret => "secret";
            public string Scope => "api-ids api-ids-impersonate";
            public string Uuid { get; set; }
        }

        /// <summary>
        /// RefreshToken starts as "first", and SaveToken overwrites it, which lets a test see the
        /// rotated value.
        /// </summary>
        private class UserConfiguration : IUserTokenServiceClientProviderConfiguration
        {
            public string Host => "127.0.0.1";
            public int Port => 8443;
            public Guid SessionId => Guid.Empty;
            public string ClientId => "addin";
            public string JetHubUri { get; set; }
            public string RefreshToken { get; set; } = "first";
            public void SaveToken(string refreshToken) => RefreshToken = refreshToken;
        }

        [Fact]
        public void Impersonation_header_holds_the_token_server_token_for_the_user_and_reuses_it_until_it_expires()
        {
            using (var server = new TokenServer())
            {
                var provider = new ImpersonationTokenMessageHeaderProvider(new ImpersonationConfiguration { JetHubUri = server.HubUri, Uuid = "7b1c" });

                // The first call fetches a client token, then an impersonation token for the Uuid.
                var token = provider.GetMessageHeader();
                // The second call must reuse the cached token: IssueCalls staying at 1 below shows
                // no second issue request went out.
                provider.GetMessageHeader();

                Assert.Contains("grant_type=client_credentials", server.LastTokenRequest);
                // In the form-encoded body the space between the two scopes becomes "+".
                Assert.Contains("scope=api-ids+api-ids-impersonate", server.LastTokenRequest);
                // The header's Parameter is the raw JWT issued for the user, so its subject is the
                // configured Uuid.
                var sent = new JwtSecurityToken(provider.GetAuthenticationHeader().Parameter);
                Assert.Equal("7b1c", sent.Subject);
                Assert.Equal(1, server.IssueCalls);
                Assert.Equal("AccessToken", token.Name);
            }
        }

        [Fact]
        public void Token_server_errors_surface_with_their_message_and_groups_are_read_from_the_users_token()
        {
            using (var server = new TokenServer())
            {
                // No Uuid is configured here; the user id is passed with each call instead.
                var client = IdentityServerClient.Create(new ImpersonationConfiguration { JetHubUri = server.HubUri });
                // The issued token carries the group "Finance" while the check asks for "finance",
                // so a true result means the group names are compared without regard to case.
                Assert.True(client.IsUserInGroups(new UserGroups { Uuid = "7b1c", Groups = { "finance" } }).Result);

                // From here the issue endpoint answers 400 with an error body.
                server.IssueAnswer = "{\"error\":true,\"errorMessage\":\"User 7b1c not found\",\"token\":\"\"}";
                // Reading Result on the failed task wraps the error in an AggregateException; its
                // inner BelroTiaException carries the server's errorMessage.
                var error = Assert.Throws<AggregateException>(() => client.GetImpersonationToken("7b1c").Result);
                Assert.Equal("User 7b1c not found", Assert.IsType<BelroTiaException>(error.InnerException).Message);
            }
        }

        [Fact]
        public void User_token_is_refreshed_with_the_stored_refresh_token_and_the_rotated_one_is_saved()
        {
            using (var server = new TokenServer())
            {
                var configuration = new UserConfiguration { JetHubUri = server.HubUri };

                // The probe exposes the protected header provider. Reading its authentication
                // header makes the provider run a refresh grant with the stored token.
                var header = new OAuthServiceClientProviderProbe(configuration).Header.GetAuthenticationHeader();

                Assert.Contains("refresh_token=first", server.LastTokenRequest);
                Assert.Equal("bob", new JwtSecurityToken(header.Parameter).Subject);
                // The rotated refresh token from the server's answer has been passed to SaveToken.
                Assert.Equal("rotated", configuration.RefreshToken);
            }
        }

        [Fact]
        public void Budget_assignment_with_an_invalid_approver_or_contributor_is_refused_before_it_is_sent()
        {
            // Port 1 is never contacted: both calls are expected to be refused before anything is
            // sent.
            var client = new BudgetServiceClient(new IMessageHeaderProvider[0], new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:1/"));
            Func<long, long, Telrirex.Services.Shared.Models.Budgeting.BudgetFormAssignmentModel> assignment = (approver, contributor) =>
                new Telrirex.Services.Shared.Models.Budgeting.BudgetFormAssignmentModel { Id = 5, FormId = 2, ApproverId = approver, ContributorId = contributor };

            // Both calls must be refused: first with approver 0 and contributor -1, then with both
            // ids negative.
            Assert.Throws<ArgumentOutOfRangeException>(() => client.SaveBudgetAssignment(assignment(0, -1)));
            Assert.Throws<ArgumentOutOfRangeException>(() => client.SaveBudgetAssignment(assignment(-1, -2)));
        }

        [Fact]
        public void A_connection_file_that_cannot_be_written_fails_the_cube_connection_with_a_BelroTia_error()
        {
            // A unique folder under the temp path, removed in the finally block.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A folder in the place of the file makes opening the file for writing fail.
            Directory.CreateDirectory(Path.Combine(folder, "Sales.odc"));
            try
            {
                // The writer type is looked up by name in the client assembly and created by
                // reflection with the constructor argument 16.
                var type = typeof(SystemServiceClient).Assembly.GetType("Telrirex.Services.Client.OfficeDataConnectionWriter");
                var writer = Activator.CreateInstance(type, 16);
                // OdcDirectory is a non-public instance property; pointing it at the temp folder
                // makes the writer target Sales.odc there.
                type.GetProperty("OdcDirectory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(writer, folder);

                // MethodInfo.Invoke wraps whatever the method throws in a
                // TargetInvocationException, so the expected BelroTiaException is checked as its
                // inner exception.
                var error = Assert.Throws<TargetInvocationException>(() =>
                    type.GetMethod("WriteCubeConnection").Invoke(writer, new object[] { "Sales", "Sales cube", "Provider=MSOLAP;Data Source=cube" }));

                Assert.IsType<BelroTiaException>(error.InnerException);
            }
            finally
            {
                // Recursive delete also removes the Sales.odc directory created inside the folder.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Subclasses the provider only to expose its protected TokenMessageHeader to the test.
        /// </summary>
        private class OAuthServiceClientProviderProbe : OAuthServiceClientProvider
        {
            public OAuthServiceClientProviderProbe(IUserTokenServiceClientProviderConfiguration configuration) : base(configuration) { }
            public TokenMessageHeaderProvider Header => TokenMessageHeader;
        }
    }
}
