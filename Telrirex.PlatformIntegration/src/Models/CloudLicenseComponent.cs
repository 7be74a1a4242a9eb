namespace Telrirex.PlatformIntegration.Models
{
   using System;
   using CloudPlatform.Licensing.API.Generated.V1;

   /// <summary>
   /// Represents a Cloud License Component in a product.
   /// </summary>
   public class CloudLicenseComponent
   {
      /// <summary>
      /// Gets the component identifier.
      /// </summary>
      /// <value>The component identifier.</value>
      public int ComponentId { get; set; }

      /// <summary>
      /// Gets the name of the component.
      /// </summary>
      /// <value>The name of the component.</value>
      public string ComponentName { get; set; }

      /// <summary>
      /// Gets the name of the product.
      /// </summary>
      /// <value>The name of the product.</value>
      public string ProductName { get; set; }

      /// <summary>
      /// Allowed levels of license to assign to resources.
      /// </summary>
      /// <value>The license level.</value>
      public LicenseLevelsDto LicenseLevel { get; set; }

      /// <summary>
      /// Gets a short license text that describes the license to the end user.
      /// </summary>
      public string LicenseDescription { get; set; }

      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString()
      {
         // LicenseLevel is written using its enum name.
         return $"ComponentID: {this.ComponentId}, Component Name: {this.ComponentName}, Product Name: {this.ProductName}, License Level: {this.LicenseLevel}, License Description: {this.LicenseDescription}";
      }

      // Methods for setting up the license component to conveniently call gRpc services.
      public static CloudLicenseComponent BuildCloudLicenseFromProductApi(LicenseComponentDto licenseComponentDto)
      {
         if (licenseComponentDto == null)
         {
            throw new ArgumentNullException(nameof(licenseComponentDto));
         }

         // Copies the fields one to one with no defaults. String fields keep whatever the DTO
         // holds.
         return new CloudLicenseComponent
         {
            ComponentId = licenseComponentDto.ComponentId,
            ComponentName = licenseComponentDto.ComponentName,
            ProductName = licenseComponentDto.ProductName,
            LicenseLevel = licenseComponentDto.LicenseLevel,
            LicenseDescription = licenseComponentDto.LicenseDescription
         };
      }
   }
}
