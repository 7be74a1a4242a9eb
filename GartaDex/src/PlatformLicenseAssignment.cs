/*
 * Plain data record for one license granted on a product, with plan, level, description and an
 * optional expiry date.
 */
using System;

namespace GartaDex
{
    public class PlatformLicenseAssignment
    {
        public int LicenseId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int LicensePlan { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string ComponentLicenseDescription { get; set; }
        public int ComponentLicenseLevel { get; set; }
    }
}
