namespace Telrirex.PlatformIntegration.Models
{
   using System;
   using System.Linq;
   using CloudPlatform.Licensing.API.Generated.V1;
   using Google.Protobuf.Collections;

   /// <summary>
   /// Represents a Cloud Organization that contains resources i.e., accounts.
   /// </summary>
   public class CloudOrganization
   {
      /// <summary>
      /// Gets the organisation identifier.
      /// </summary>
      /// <value>The organization identifier.</value>
      public int OrgId { get; set; }

      /// <summary>
      /// Gets the name of the organization.
      /// </summary>
      /// <value>The name of the organization.</value>
      public string OrgName { get; set; }

      /// <summary>
      /// Accounts within an organization that require licensing.
      /// </summary>
      public int[] Accounts { get; set; }

      // Methods for setting up the organization to conveniently call gRpc services.
      public static CloudOrganization BuildOrganizationFromProductApi(OrganizationDto organizationDto)
      {
         if (organizationDto is null)
         {
            throw new ArgumentNullException(nameof(organizationDto));
         }

         return new CloudOrganization
         {
            OrgId = organizationDto.Id,
            Accounts = organizationDto.Accounts?.Select(x => x).ToArray(),
            OrgName = organizationDto.Name
         };
      }
   }
}
