/*
 * Tests how the product API repository's licence request fails when nothing listens at the
 * platform address, and when the request carries no access token. The helper binds a loopback
 * listener to port 0 so the system picks a free port, reads that port and stops the listener. It
 * then points a mocked configuration's product API URI at the now-closed port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Moq;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Models.ProductApi;
using Telrirex.PlatformIntegration.Repositories;
using Xunit;

namespace Backend.Tests.PlatformIntegration
{
    public class PlatformLicenceClientTests
    {
        private static ProductApiRepository CreateRepositoryOnClosedPort()
        {
            // Port 0 asks the system for any free port. Stopping the listener leaves that port
            // closed, so connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var settings = new Mock<ICloudConfigurationVariables>();
            settings.Setup(s => s.ProductApiUri).Returns($"https://127.0.0.1:{port}");
            return new ProductApiRepository(settings.Object);
        }

        [Fact]
        public async Task LicencesAreRefusedWhenThePlatformCannotBeReached()
        {
            // The fourth argument is an access token; its presence lets the call reach the
            // network.
            var request = new GetApplicationLicensesRequest(null, 1, "Jet", "access-token");

            var error = await Assert.ThrowsAsync<RpcException>(() => CreateRepositoryOnClosedPort().GetApplicationLicenses(request, CancellationToken.None));

            // gRPC reports the refused connection as Unavailable.
            Assert.Equal(StatusCode.Unavailable, error.StatusCode);
        }

        [Fact]
        public async Task RequestWithoutTokenIsRefusedBeforeAnyCall()
        {
            var request = new GetApplicationLicensesRequest(null, 1, "Jet");

            // A call that reached the closed port would fail with RpcException, so an
            // InvalidOperationException shows the missing token stopped it first.
            await Assert.ThrowsAsync<InvalidOperationException>(() => CreateRepositoryOnClosedPort().GetApplicationLicenses(request, CancellationToken.None));
        }
    }
}
