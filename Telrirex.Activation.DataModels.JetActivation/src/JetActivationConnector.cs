/*
 * Maps one licensed connector of a company to the JetActivationConnectors table, linked to its
 * JetActivationCompany by CompanyActivationCode.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationConnectors")]

    public class JetActivationConnector

    {

        [Key]

        public Int64 Id { get; set; }

        public Guid CompanyActivationCode { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(20)]

        public String LicenseNumber { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>
        /// ConnectorType numbers from 1, so a connector whose Type is never set holds 0, which
        /// matches no named member.
        /// </summary>
        public ConnectorType Type { get; set; }

        public Byte ShouldDelete { get; set; }

        public Int32 NAVEntryNumber { get; set; }

        public virtual JetActivationCompany Company { get; set; }



        public JetActivationConnector()
        {
            LicenseNumber = String.Empty;
            LastModified = DateTime.Now;
        }
    }
}
