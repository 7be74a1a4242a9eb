/*
 * Maps one activation record of a user to the JetActivationUserActivations table. It holds the
 * machine's IP addresses, MAC address, machine name and Jet version with a timestamp, and belongs
 * to one JetActivationUser through UserId.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Data.SqlTypes;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationUserActivations")]

    public class JetActivationUserActivation

    {

        [Key]

        public Int64 Id { get; set; }

        public Int64 UserId { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(15)]

        public String InternalIPAddress { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(15)]

        public String ExternalIPAddress { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(24)]

        public String JetVersion { get; set; }

        public DateTime JetTimestamp { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(20)]

        public String MACAddress { get; set; }

        [Required(AllowEmptyStrings = true), MaxLength(64)]

        public String MachineName { get; set; }

        public DateTime LastModified { get; set; }

        public virtual JetActivationUser User { get; set; }



        public JetActivationUserActivation()
        {
            InternalIPAddress = String.Empty;
            ExternalIPAddress = String.Empty;
            JetVersion = String.Empty;
            // Starts at the smallest SQL Server datetime, because default(DateTime) cannot be
            // stored in that column type.
            JetTimestamp = SqlDateTime.MinValue.Value;
            MACAddress = String.Empty;
            MachineName = String.Empty;
            LastModified = DateTime.Now;
        }
    }
}
