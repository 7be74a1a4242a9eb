/*
 * Maps a company's activation record to the JetActivationCompanies table. It is the hub of the
 * model: JetActivationContext hangs connectors, users, additional domains and user additional
 * domains off its ActivationCode, and ties it to exactly one JetActivationCustomer through
 * CustomerId.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Data.SqlTypes;

using System.Collections.Generic;




namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationCompanies")]

    public class JetActivationCompany

    {

        /// <summary>
        /// The Guid key is also the value each child row holds in its CompanyActivationCode foreign
        /// key.
        /// </summary>
        [Key]

        public Guid ActivationCode { get; set; }

        public Int64 CustomerId { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(50)]

        public String Name { get; set; }

        public Byte FullDomainLicensed { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(250)]

        public String DomainName { get; set; }

        public Int32 EssentialsConnectorCount { get; set; }

        public Int32 EnterpriseConnectorCount { get; set; }

        public Int32 MobileConnectorCount { get; set; }

        public Int32 DesignerCount { get; set; }

        public Int32 ViewerCount { get; set; }

        public Byte Expires { get; set; }

        public DateTime EndDate { get; set; }

        public DateTime LastModified { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(20)]

        public String NAVLicenseNumber { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(250)]

        public String PivotierProducts { get; set; }

        public Int32 LicenseType { get; set; }

        public virtual JetActivationCustomer Customer { get; set; }

        public virtual ICollection<JetActivationConnector> Connectors { get; set; }

        public virtual ICollection<JetActivationUser> Users { get; set; }

        public virtual ICollection<JetActivationAddlDomain> AddlDomains { get; set; }

        public virtual ICollection<JetActivationUserAddlDomain> UserAddlDomains { get; set; }

        public JetActivationCompany()
        {
            Name = String.Empty;
            DomainName = String.Empty;
            NAVLicenseNumber = String.Empty;
            // SqlDateTime.MinValue is the earliest value a SQL Server datetime column can hold,
            // while default(DateTime) lies below that range and would fail on save.
            EndDate = SqlDateTime.MinValue.Value;
            LastModified = DateTime.Now;
            // The child collections start as empty sets, so callers can add children to a new
            // company without a null check; Entity Framework can fill the virtual collections when
            // loading.
            Connectors = new HashSet<JetActivationConnector>();
            Users = new HashSet<JetActivationUser>();
            AddlDomains = new HashSet<JetActivationAddlDomain>();
            UserAddlDomains = new HashSet<JetActivationUserAddlDomain>();
        }
    }
}
