/*
 * Maps a username and domain pair for a user to the JetActivationUserAddlDomains table. Each row
 * has two required parents, a JetActivationUser through ActivationUserID and a
 * JetActivationCompany through CompanyActivationCode. Deleting the company does not cascade to
 * these rows directly.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationUserAddlDomains")]

    public class JetActivationUserAddlDomain

    {

        [Key]

        public Int64 Id { get; set; }

        /// <summary>
        /// Foreign key to JetActivationUser.Id, set in JetActivationContext.
        /// </summary>
        public Int64 ActivationUserID { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Username { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Domain { get; set; }

        public Guid CompanyActivationCode { get; set; }

        public DateTime LastModified { get; set; }

        public Byte ShouldDelete { get; set; }

        public Int32 NAVEntryNumber { get; set; }

        public virtual JetActivationUser User { get; set; }

        public virtual JetActivationCompany Company { get; set; }



        public JetActivationUserAddlDomain()
        {
            Username = String.Empty;
            Domain = String.Empty;
            LastModified = DateTime.Now;
        }
    }
}
