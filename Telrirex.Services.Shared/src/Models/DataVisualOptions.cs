/*
 * Holds the display options shared by every kind of data visual and serializes them as a data
 * contract. The KnownType list lets the serializer read and write the derived option types through
 * this base type. Both collections are created on first read, so neither is ever null. Equality
 * compares the two flags and then both collections element by element in order. The hash combines
 * the same values with XOR. ToString renders the object as JSON through JsonUtility.
 */
namespace Telrirex.Services.Shared.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    [DebuggerDisplay("{GetType().ToString(),nq}")]
    [KnownType(typeof(ChartOptions))]
    [KnownType(typeof(SlicerOptions))]
    [KnownType(typeof(DataGridOptions))]
    [KnownType(typeof(PerformanceTileOptions))]
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "DataVisualOptions", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal abstract class DataVisualOptions : IExtensibleDataObject
    {
        [DataMember(Name = "showBorder")]
        public bool ShowBorder { get; set; }

        [DataMember(Name = "transparentBackground")]
        public bool TransparentBackground { get; set; }

        [DataMember(Name = "reverseSigns")]
        public Collection<MemberOption<bool>> ReverseSigns
        {
            // DataContractSerializer does not run constructors or field initializers, so the
            // backing field is null after deserialization. Creating the collection on first access
            // gives the serializer a list to add items to, and callers always get a usable list.
            get { return myReverseSigns ?? (myReverseSigns = new Collection<MemberOption<bool>>()); }
        }

        [DataMember(Name = "numberFormats")]
        public Collection<MemberOption<NumberFormat>> NumberFormats
        {
            get { return myNumberFormats ?? (myNumberFormats = new Collection<MemberOption<NumberFormat>>()); }
        }

        /// <summary>
        /// Keeps members that this contract does not know, so they survive a read-then-write round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            // An exact type match is required, so two different derived option types are never
            // equal even when the shared fields match.
            if (obj == null || GetType() != obj.GetType()) return false;
            var other = (DataVisualOptions)obj;
            if (ShowBorder != other.ShowBorder) return false;
            if (TransparentBackground != other.TransparentBackground) return false;

            if (ReverseSigns.Count != other.ReverseSigns.Count) return false;
            // Elements are compared by position, so order matters: [a, b] does not equal [b, a].
            if (ReverseSigns.Where((r, i) => !r.Equals(other.ReverseSigns[i])).Any()) return false;

            if (NumberFormats.Count != other.NumberFormats.Count) return false;
            if (NumberFormats.Where((n, i) => !n.Equals(other.NumberFormats[i])).Any()) return false;
            return true;
            }

        public override int GetHashCode()
            {
            int hashCode = 0;
            hashCode ^= ShowBorder.GetHashCode();
            hashCode ^= TransparentBackground.GetHashCode();
            // Null entries are skipped. Because XOR gives the same result in any order, equal
            // lists always produce equal hashes.
            foreach (var reverseSign in ReverseSigns.Where(reverseSign => reverseSign != null))
            hashCode ^= reverseSign.GetHashCode();
            foreach (var numberFormat in NumberFormats.Where(numberFormat => numberFormat != null))
            hashCode ^= numberFormat.GetHashCode();
            return hashCode;
            }

        public override string ToString()
        {
            // The runtime type is serialized, so all members of the derived type appear in the
            // JSON, not just the base ones.
            return JsonUtility.ToJson(this);
        }

        private Collection<MemberOption<bool>> myReverseSigns;
        private Collection<MemberOption<NumberFormat>> myNumberFormats;
    }
}
