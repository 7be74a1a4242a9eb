/*
 * Describes a calculated-field formula as a serializable value made of a flow type, a sign
 * reversal, a source table, an optional field and a set of NavCalcFormulaTableFilter entries. Both
 * classes implement IExtensibleDataObject, so members they don't declare survive a
 * DataContractSerializer round trip. Both also define value equality, with a hash built by XOR
 * over the same members.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Shared.Nav
{
    [DataContract]
    [KnownType(typeof(NavCalcFormulaTableFilter))]
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavCalcFormula : IExtensibleDataObject
    {
        #region Data contract

        [DataMember]
        public FlowType FlowType { get; set; }

        [DataMember]
        public bool ReverseSign { get; set; }

        [DataMember]
        public int Table { get; set; }

        [DataMember]
        public int? Field { get; set; }

        /// <summary>
        /// The field, not the property, is the data member. DataContractSerializer runs no
        /// constructors or field initializers, so after deserialization this field can be null, and
        /// the getter then creates an empty collection on first read.
        /// </summary>
        [DataMember]
        private Collection<NavCalcFormulaTableFilter> myTableFilters;
        public Collection<NavCalcFormulaTableFilter> TableFilters
        {
            get { return myTableFilters ?? (myTableFilters = new Collection<NavCalcFormulaTableFilter>()); }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NavCalcFormula)obj;
            if (this.FlowType != other.FlowType)
            {
                return false;
            }

            if (this.ReverseSign != other.ReverseSign)
            {
                return false;
            }

            if (this.Table != other.Table)
            {
                return false;
            }

            // Two null Fields are equal, two values must match, and a null never equals a value.
            if (this.Field.HasValue ^ other.Field.HasValue)
            {
                return false;
            }
            else
            {
                if (this.Field.HasValue)
                {
                    if (this.Field.Value != other.Field.Value)
                    {
                        return false;
                    }
                }
            }

            // Filters are compared by count and then by membership through
            // NavCalcFormulaTableFilter.Equals, so the same filters in another order compare
            // equal.
            if (this.TableFilters.Count != other.TableFilters.Count)
            {
                return false;
            }

            if (this.TableFilters.Any(t => { return !other.TableFilters.Contains(t); }))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XOR ignores order, matching the order-free filter comparison. A null Field adds 0, the
        /// same as Field 0. Example: FlowType hash h, both bools false, Table 3, Field 5 and no
        /// filters gives h ^ 0 ^ 3 ^ 5 = h ^ 6.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 0;

            result ^= this.FlowType.GetHashCode();

            result ^= this.ReverseSign.GetHashCode();

            result ^= this.Table.GetHashCode();

            result ^= (this.Field.HasValue ? this.Field.Value : 0);

            foreach (var t in this.TableFilters)
            {
                result ^= t.GetHashCode();
            }

            return result;
        }
    }

    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavCalcFormulaTableFilter : IExtensibleDataObject
    {
        #region Data contract

        [DataMember]
        public int Field { get; set; }

        [DataMember]
        public NavCalcFormulaTableFilterType Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool OnlyMaxLimit { get; set; }
        
        [DataMember]
        public bool ValueIsFilter { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NavCalcFormulaTableFilter)obj;
            if (this.Field != other.Field)
            {
                return false;
            }

            if (this.Type != other.Type)
            {
                return false;
            }

            // String equality is ordinal and case-sensitive, and two null Values count as equal.
            if (this.Value != other.Value)
            {
                return false;
            }

            if (this.OnlyMaxLimit != other.OnlyMaxLimit)
            {
                return false;
            }

            if (this.ValueIsFilter != other.ValueIsFilter)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // A null Value contributes 0, consistent with null equalling null in Equals.
            return 0 ^ this.Field.GetHashCode() ^ this.Type.GetHashCode() ^ (this.Value != null ? this.Value.GetHashCode() : 0) ^ this.OnlyMaxLimit.GetHashCode() ^ this.ValueIsFilter.GetHashCode();
        }
    }
}
