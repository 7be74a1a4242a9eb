/*
 * Checks that the platform integration service's user lookup does not answer a request for one
 * organization with users fetched for another. The mocked repository builds a single user carrying
 * the organization ID from each request it receives. The returned user therefore shows which
 * request produced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using Telrirex.PlatformIntegration;
using Telrirex.PlatformIntegration.Authentication;
using Telrirex.PlatformIntegration.Models;
using Telrirex.PlatformIntegration.Models.Configs;
using Telrirex.PlatformIntegration.Models.ProductApi;
using Telrirex.PlatformIntegration.Repositories;
using Xunit;

namespace Backend.Tests.PlatformIntegration
{
    public class PlatformUsersCacheTests
    {
        [Fact]
        public async Task UsersOfOneOrganizationAreNotServedForAnother()
        {
            var repository = new Mock<IProductApiRepository>();
            repository.Setup(r => r.GetUsers(It.IsAny<GetUsersRequest>(), It.IsAny<CancellationToken>()))
                .Returns((GetUsersRequest request, CancellationToken token) => Task.FromResult<IEnumerable<CloudUser>>(new[] { new CloudUser { OrganizationId = request.OrganizationId } }));
            // The constructor is not public, so the service is built through reflection with the
            // mocked configuration, authentication and repository, and null as the last argument.
            var service = (PlatformIntegrationService)Activator.CreateInstance(typeof(PlatformIntegrationService), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { new Mock<ICloudConfigurationVariables>().Object, new Mock<ICloudAuthentication>().Object, repository.Object, null }, null);

            // This first call is for organization 1, so anything the service keeps from it belongs
            // to organization 1.
            await service.GetUsersAsync(new GetUsersRequest(null, 1, "token-of-organization-1"));
            var users = await service.GetUsersAsync(new GetUsersRequest(null, 2, "token-of-organization-2"));

            // An answer reused from the first call would carry organization 1; 2 shows the
            // repository was asked again.
            Assert.Equal(2, users.Users.Single().OrganizationId);
        }
    }
}
