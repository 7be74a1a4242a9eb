/*
 * Maps a customer to the JetActivationCustomers table. A customer owns any number of
 * JetActivationCompany rows, each pointing back to it through CustomerId as a required key.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Collections.Generic;




namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationCustomers")]

    public class JetActivationCustomer

    {

        [Key]

        public Int64 Id { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(50)]

        public String Name { get; set; }

        public DateTime LastModified { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(20)]

        public String NAVCustomerNumber { get; set; }

        public virtual ICollection<JetActivationCompany> Companies { get; set; }



        public JetActivationCustomer()
        {
            Name = String.Empty;
            NAVCustomerNumber = String.Empty;
            LastModified = DateTime.Now;
            // An empty set lets companies be added to a new customer without a null check.
            Companies = new HashSet<JetActivationCompany>();
        }
    }
}
