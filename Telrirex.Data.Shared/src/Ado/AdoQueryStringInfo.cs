/*
 * Pairs query text with an optional table name in a data-contract type that converts implicitly to
 * its query text and compares instances by both values.
 */
namespace Telrirex.Data.Shared.Ado
{
    using System;
    using System.Runtime.Serialization;
    using System.Data.Common;
    using System.Reflection;

    using Telrirex;
    using GartaDex;
    using Telrirex.Services.Shared.Models;


    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class AdoQueryStringInfo
    {
        [DataMember]
        public string Table { get; private set; }

        [DataMember]
        public string QueryString { get; set; }

        /// <summary>
        /// The query must be non-empty, while the table defaults to empty and only null is
        /// rejected, so a constructed instance always has a non-null Table.
        /// </summary>
        public AdoQueryStringInfo(string queryString, string table = "")
        {
            if (string.IsNullOrEmpty(queryString))
            {
                throw new ArgumentNullException(nameof(queryString));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            this.Table = table;
            this.QueryString = queryString;
        }

        /// <summary>
        /// A null instance converts to an empty string rather than null.
        /// </summary>
        public static implicit operator string(AdoQueryStringInfo info)
        {
            return info?.QueryString ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var that = (AdoQueryStringInfo)obj;
            return that.Table.IsEquivalentTo(Table) && that.QueryString.IsEquivalentTo(QueryString);
        }

        public override int GetHashCode()
        {
            // Adds both hashes, treating a null value as zero.
            return (0
                + (Table?.GetHashCode() ?? 0)
                + (QueryString?.GetHashCode() ?? 0));
        }
    }
}
