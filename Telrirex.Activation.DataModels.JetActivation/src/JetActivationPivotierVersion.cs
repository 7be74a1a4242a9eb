/*
 * Maps one released Pivotier version, stored as Major and Minor numbers with a release date, to
 * the JetActivationPivotierVersions table.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Data.SqlTypes;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationPivotierVersions")]

    public class JetActivationPivotierVersion

    {

        [Key]

        public Int64 Id { get; set; }

        public Int32 Major { get; set; }

        public Int32 Minor { get; set; }

        public DateTime ReleaseDate { get; set; }

        public DateTime LastModified { get; set; }



        public JetActivationPivotierVersion()
        {
            // Starts at the smallest SQL Server datetime, since default(DateTime) would not save.
            ReleaseDate = SqlDateTime.MinValue.Value;
            LastModified = DateTime.Now;
        }
    }
}
