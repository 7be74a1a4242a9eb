/*
 * Fetches users, user permissions and application licenses from the product API over gRPC and maps
 * the replies into the program's models. Each call builds a new Products client on a channel made
 * by the base Repository from the request, so the request must carry an access token or channel
 * creation throws InvalidOperationException. A reply with no response or no list yields an empty
 * sequence, except permissions, which yield null. Mapping goes through LINQ Select, so the
 * conversion runs only when the caller enumerates the result.
 */
namespace Telrirex.PlatformIntegration.Repositories
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Threading;
   using System.Threading.Tasks;
   using CloudPlatform.Licensing.Products.API.Generated.V1;
   using Telrirex.PlatformIntegration.Models;
   using Telrirex.PlatformIntegration.Models.Configs;
   using Telrirex.PlatformIntegration.Models.ProductApi;
   using Telrirex.PlatformIntegration.Repositories.Abstractions;

   internal class ProductApiRepository : Repository, IProductApiRepository
   {
      public ProductApiRepository(ICloudConfigurationVariables configurationVariables)
          : base(configurationVariables)
      {
      }

      public async Task<IEnumerable<CloudUser>> GetUsers(GetUsersRequest request, CancellationToken cancellationToken)
      {
         var products = this.CreateGrpcProductsClient(request);

         // The two nulls are the call headers and deadline: the bearer token reaches the call
         // through the channel credentials, and no deadline is set. The product name comes from
         // configuration, not from the request.
         var response = await products.GetUsersAsync(
             new GetUsersRequestDto()
             {
                Filter = new GetUsersRequestDto.Types.FilterUsersDto
                {
                   OrganizationId = request.OrganizationId,
                   ProductName = this.ConfigurationVariables.ProductName,
                   Licensed = request.LicensedUsersOnly
                }
             },
             null,
             null,
             cancellationToken);

         return response?.Users?.Select(s => CloudUser.BuildUserFromProductApi(s)) ?? Enumerable.Empty<CloudUser>();
      }

      public async Task<IEnumerable<string>> GetUserPermissions(GetUserPermissionsRequest request, CancellationToken cancellationToken)
      {
         var products = this.CreateGrpcProductsClient(request);

         var response = await products.GetPermissionsAsync(
             new GetUserPermissionsRequestDto()
             {
                OrganizationId = request.OrganizationId,
                UserId = request.UserId
             },
             null,
             null,
             cancellationToken);

         // Unlike the other two methods, a missing response or permission list gives null rather
         // than an empty sequence.
         return response?.Permissions?.Select(s => s.ToString()) ?? null;
      }

      public async Task<IEnumerable<CloudLicenseComponent>> GetApplicationLicenses(GetApplicationLicensesRequest request, CancellationToken cancellationToken)
      {
         var products = this.CreateGrpcProductsClient(request);

         var response = await products.GetApplicationLicensesAsync(
             new GetApplicationLicensesRequestDto()
             {
                OrganizationId = request.OrganizationId,
                ProductName = request.ProductName
             },
             null,
             null,
             cancellationToken);

         // Here the product name is taken from the request. A null entry in Licenses makes the
         // mapping throw ArgumentNullException when the result is enumerated, not when this method
         // returns.
         return response?.Licenses?.Select(CloudLicenseComponent.BuildCloudLicenseFromProductApi) ?? Enumerable.Empty<CloudLicenseComponent>();
      }

      private Products.ProductsClient CreateGrpcProductsClient(BaseRequest request)
      {
         return new Products.ProductsClient(this.CreateGrpcChannel(request));
      }
   }
}
