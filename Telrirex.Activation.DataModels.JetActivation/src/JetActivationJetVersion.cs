/*
 * Maps one released Jet version, stored as Major, Minor and Build numbers with a release date, to
 * the JetActivationJetVersions table.
 */
using System;

using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

using System.Data.SqlTypes;



namespace Telrirex.Activation.DataModels.JetActivation
{
    [Table("JetActivationJetVersions")]

    public class JetActivationJetVersion

    {

        [Key]

        public Int64 Id { get; set; }

        public Int32 Major { get; set; }

        public Int32 Minor { get; set; }

        public Int32 Build { get; set; }

        public DateTime ReleaseDate { get; set; }

        public DateTime LastModified { get; set; }



        public JetActivationJetVersion()
        {
            // Starts at the smallest SQL Server datetime, since default(DateTime) would fail to
            // save.
            ReleaseDate = SqlDateTime.MinValue.Value;
            LastModified = DateTime.Now;
        }
    }
}
