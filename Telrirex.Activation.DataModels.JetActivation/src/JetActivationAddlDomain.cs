/*
 * Maps one extra domain of a company to the JetActivationAddlDomains table through Entity
 * Framework. JetActivationContext links each row to its JetActivationCompany by
 * CompanyActivationCode.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationAddlDomains")]

    public class JetActivationAddlDomain

    {

        [Key]

        public Int64 Id { get; set; }

        public Guid CompanyActivationCode { get; set; }

        [Required(AllowEmptyStrings= true), MaxLength(128)]

        public String Domain { get; set; }

        public DateTime LastModified { get; set; }

        public Byte ShouldDelete { get; set; }

        public Int32 NAVEntryNumber { get; set; }



        public virtual JetActivationCompany Company { get; set; }

        public JetActivationAddlDomain()
        {
            // Required(AllowEmptyStrings = true) rejects null but accepts an empty string, so
            // starting at String.Empty lets a new row pass validation before Domain is set.
            Domain = String.Empty;
            LastModified = DateTime.Now;
        }
    }
}
