/*
 * Tests AccountServiceClient end to end over HTTP. Each test builds the client on
 * BelviDorHttpClient with a fixed bearer header and points it at OneShotService, a local listener
 * that answers a single request with a set status and JSON body and records what it received.
 * Successful answers are read from the "Data" envelope. Service errors go to the callback set for
 * their code; a callback that returns true makes the call yield null, and one that returns false
 * leaves the error to be thrown. An address with no listener is reported as ServiceNotRunning.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BelviDor.Accounts.Client;
using BelviDor.Shared.Client;
using BelviDor.Shared.Client.Exceptions;
using Xunit;

namespace Backend.Tests.BelviDor
{
    public class AccountServiceClientTests
    {
        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port; it is released so the test's listener or
            // client can use it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Every request carries "Bearer t0ken", which GetUser's test finds in the recorded header.
        /// </summary>
        internal static AccountServiceClient ClientFor(string baseUrl) =>
            new AccountServiceClient(new BelviDorHttpClient(baseUrl, () => new AuthenticationHeaderValue("Bearer", "t0ken"), new JsonSerializer()), new WebQueryProvider());

        /// <summary>
        /// Answers one request on 127.0.0.1 with a fixed status and JSON body, and keeps its
        /// method, path and authorization header.
        /// </summary>
        private sealed class OneShotService : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public string BaseUrl { get; }

            /// <summary>
            /// Completes, after the response is sent, with "method path authorization",
            /// space-separated.
            /// </summary>
            public Task<string> Request { get; }

            public OneShotService(int status, string json)
            {
                BaseUrl = $"http://127.0.0.1:{FreePort()}/";
                listener.Prefixes.Add(BaseUrl);
                listener.Start();
                // GetContext blocks this task until the one request arrives; later requests get no
                // answer.
                Request = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var seen = $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {context.Request.Headers["Authorization"]}";
                    var body = Encoding.UTF8.GetBytes(json);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return seen;
                });
            }

            public void Dispose() => listener.Close();
        }

        [Fact]
        public async Task GetUser_reads_the_user_the_service_returns()
        {
            var uuid = Guid.NewGuid();
            // The user comes wrapped in a "Data" object; Uuid and IsAdmin are read from it.
            using (var service = new OneShotService(200, "{\"Data\":{\"Uuid\":\"" + uuid + "\",\"IsAdmin\":true}}"))
            {
                var user = await ClientFor(service.BaseUrl).GetUser(uuid.ToString());

                Assert.Equal(uuid, user.Uuid);
                Assert.True(user.IsAdmin);
                // Awaited after the call, so the recorded request is complete: GET on
                // /users/{uuid} with the bearer token.
                Assert.Equal($"GET /users/{uuid} Bearer t0ken", await service.Request);
            }
        }

        [Fact]
        public async Task Service_error_goes_to_the_callback_of_its_code_or_is_thrown()
        {
            const string notFound = "{\"Code\":120,\"DefaultMessage\":\"not found\",\"Parameters\":[\"x\"]}";
            BelviDorServiceError seen = null;
            using (var service = new OneShotService(404, notFound))
            {
                // A callback that returns true marks the error as handled: the call yields null.
                Assert.Null(await ClientFor(service.BaseUrl).GetUser("x", e => e.UserNotFound = error => { seen = error; return true; }));
                // The 404 body's Code 120 reached the UserNotFound callback.
                Assert.Equal(120, seen.Code);
            }

            // A fresh service, because each one answers only one request.
            using (var service = new OneShotService(404, notFound))
            {
                // With no callback set, the same error is thrown as BelviDorServiceException.
                await Assert.ThrowsAsync<BelviDorServiceException>(() => ClientFor(service.BaseUrl).GetUser("x"));
            }
        }

        [Fact]
        public async Task A_callback_that_returns_false_leaves_the_error_unhandled()
        {
            var called = false;
            using (var service = new OneShotService(404, "{\"Code\":120,\"DefaultMessage\":\"not found\",\"Parameters\":[\"x\"]}"))
            {
                await Assert.ThrowsAsync<BelviDorServiceException>(() => ClientFor(service.BaseUrl).GetUser("x", e => e.UserNotFound = error => { called = true; return false; }));
            }

            // The callback ran even though the call still threw.
            Assert.True(called);
        }

        [Fact]
        public void Unreachable_service_is_reported_as_service_not_running_with_its_address()
        {
            // Nothing listens on this freshly freed port, so the connection fails.
            var baseUrl = $"http://127.0.0.1:{FreePort()}/";
            BelviDorServiceError seen = null;

            var groups = ClientFor(baseUrl).GetGroups(e => e.ServiceNotRunning = error => { seen = error; return true; });

            Assert.Null(groups);
            // The error carries the ServiceTierNotRunning code, with the base URL as its only
            // parameter.
            Assert.Equal(ClientErrorCodes.ServiceTierNotRunning, seen.Code);
            Assert.Equal(new[] { baseUrl }, seen.Parameters);
        }

        [Fact]
        public void GetMyProfile_returns_null_when_a_handled_error_leaves_no_response()
        {
            var baseUrl = $"http://127.0.0.1:{FreePort()}/";

            // The handled connection failure leaves no response to read, so the call yields null
            // rather than throwing.
            Assert.Null(ClientFor(baseUrl).GetMyProfile(e => e.ServiceNotRunning = error => true));
        }
    }
}
