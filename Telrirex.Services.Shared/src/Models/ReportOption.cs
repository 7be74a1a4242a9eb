/*
 * A public serializable option with an id, a title, a value, and flags for having a lookup and for
 * being a data source. Both constructors turn missing text into empty strings. The Value getter
 * does the same for later null assignments, so Equals and GetHashCode can call string members
 * directly on Value.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportOption", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class ReportOption
    {
        public ReportOption(Guid id, string title, string value, bool hasLookup, bool isDataSource = false)
        {
            this.Id = id;
            this.Title = title ?? string.Empty;
            this.Value = value ?? string.Empty;
            this.HasLookup = hasLookup;
            this.IsDataSource = isDataSource;
        }

        public ReportOption()
        {
            Id = Guid.Empty;
            Title = string.Empty;
            Value = string.Empty;
            HasLookup = false;
            IsDataSource = false;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Value
        {
	        // Assigning null stores null, but the next read replaces it with an empty string and
	        // keeps that, so Value never reads as null.
	        get { return myValue ?? (myValue = string.Empty); }
            set { myValue = value; }
        }

	    private string myValue = null;

        [DataMember]
        public bool HasLookup { get; set; }

        [DataMember]
        public bool IsDataSource { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (ReportOption) obj;
         
            return
                Id.Equals(other.Id) &&
                Title.Equals(other.Title) &&
                Value.Equals(other.Value) &&
                HasLookup == other.HasLookup &&
                IsDataSource == other.IsDataSource;
        }

        public override int GetHashCode()
        {
            // Flags add 1 when true and 0 when false, so an option with both flags set hashes 2
            // higher than the same option with neither flag set.
            return
                Id.GetHashCode() +
                Title.GetHashCode() +
                Value.GetHashCode() +
                HasLookup.GetHashCode() +
                IsDataSource.GetHashCode();
        }

        
    }
}
