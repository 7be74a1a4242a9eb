/*
 * Maps a licensed user of a company to the JetActivationUsers table. Each user belongs to one
 * JetActivationCompany through CompanyActivationCode and owns its activation records and user
 * domain rows, which point back through UserId and ActivationUserID.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Collections.Generic;




namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationUsers")]

    public class JetActivationUser

    {

        [Key]

        public Int64 Id { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Username { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Domain { get; set; }

        public Byte HasActivated { get; set; }

        public Guid CompanyActivationCode { get; set; }

        public Byte IsDesigner { get; set; }

        public DateTime LastModified { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public Int32 NAVEntryNumber { get; set; }

        public Byte ShouldDelete { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Name { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(128)]

        public String Email { get; set; }

        public virtual ICollection<JetActivationUserActivation> Activations { get; set; }

        public virtual ICollection<JetActivationUserAddlDomain> UserAddlDomains { get; set; }

        public virtual JetActivationCompany Company { get; set; }



        public JetActivationUser()
        {
            Username = String.Empty;
            Domain = String.Empty;
            LastModified = DateTime.Now;
            // Set explicitly because the enum's default value 0 is Excel, so without this line a
            // new user would be Excel rather than Windows.
            AuthenticationType = AuthenticationType.Windows;
            Name = String.Empty;
            // Empty sets let activations and domain rows be added to a new user before it is
            // saved.
            Activations = new HashSet<JetActivationUserActivation>();
            UserAddlDomains = new HashSet<JetActivationUserAddlDomain>();
        }
    }
}
