/*
 * Holds one named member's caption, member, field, hierarchy and level types, calculation flag,
 * number format, format string and parent name, together with a tree of child members, for
 * data-contract serialization. The constructor sets everything; afterwards only ParentName,
 * NumberFormat and FormatString can change, and children are added through the lazily created
 * Children list. Equals and GetHashCode both descend into the children through the children's own
 * Equals and GetHashCode, so they cover the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [DebuggerDisplay("{Name}:{MemberType}")]
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "CubeMember", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class CubeMember : IExtensibleDataObject
    {
        /// <summary>
        /// Only name, caption and member type are required. The defaults give a string-typed
        /// attribute member with no parent or format string, the general number format, an unknown
        /// level type, and no calculation.
        /// </summary>
        public CubeMember(string name, string caption, MemberType memberType, FieldType fieldType = FieldType.String, HierarchyType hierarchyType = HierarchyType.Attribute, bool isCalculated = false, string parentName = null, MemberNumberFormat numberFormat = MemberNumberFormat.GeneralNumber, string formatString=null, LevelType levelType=LevelType.Unknown)
        {
            Name = name;
            Caption = caption;
            MemberType = memberType;
            FieldType = fieldType;
            ParentName = parentName;
            NumberFormat = numberFormat;
            FormatString = formatString;
            HierarchyType = hierarchyType;
            IsCalculated = isCalculated;
            LevelType = levelType;
        }

        [DataMember(Name = "name")]
        public string Name
        {
            get;
            private set;
        }

        [DataMember(Name = "caption")]
        public string Caption
        {
            get;
            private set;
        }

        [DataMember(Name = "memberType")]
        public MemberType MemberType
        {
            get;
            private set;
        }

        [DataMember(Name = "fieldType")]
        public FieldType FieldType
        {
            get;
            private set;
        }

        [DataMember(Name = "hierarchyType")]
        public HierarchyType HierarchyType
        {
            get; private set;
        }

        [DataMember(Name = "levelType")]
        public LevelType LevelType { get; private set; }

        [DataMember(Name = "parentName")]
        public string ParentName
        {
            get;
            set;
        }

        [DataMember(Name = "numberFormat")]
        public MemberNumberFormat NumberFormat
        {
            get;
            set;
        }

        [DataMember(Name="formatString")]
        public string FormatString
        {
            get;
            set;
        }

        /// <summary>
        /// Created on first read of Children. The list stays open to changes, and Equals and
        /// GetHashCode read it, so adding a child to a member already used as a set element or
        /// dictionary key changes that member's hash.
        /// </summary>
        private List<CubeMember> myChildren;
        [DataMember(Name = "children")]
        public List<CubeMember> Children
        {
            get
            {
                return myChildren ?? (myChildren = new List<CubeMember>());
            }
        }

        [DataMember(Name = "isCalculated")]
        public bool IsCalculated
        {
            get;
            private set;
        }

        /// <summary>
        /// This property is unused. It is included here only to satisfy the requirements of the IExtensibleDataObject interface.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
        
        public override bool Equals(object obj)
        {
            var other = obj as CubeMember;
            if (other == null)
                return false;

            if (Name != other.Name)
                return false;
            if (Caption != other.Caption)
                return false;
            if (MemberType != other.MemberType)
                return false;
            if (FieldType != other.FieldType)
                return false;
            if (HierarchyType != other.HierarchyType)
                return false;
            if (LevelType != other.LevelType)
                return false;
            if (IsCalculated != other.IsCalculated)
                return false;
            if (ParentName != other.ParentName)
                return false;
            if (NumberFormat != other.NumberFormat)
                return false;
            if (FormatString != other.FormatString)
                return false;
            // Children are compared without regard to order: the counts must match, and each child
            // of the other member must be found here by Contains. Contains calls
            // CubeMember.Equals, so grandchildren are compared too; for example, children [A, B]
            // match [B, A].
            if (Children.Count != other.Children.Count)
                return false;

            return other.Children.TrueForAll(child => Children.Contains(child));
        }

        public override int GetHashCode()
        {
            var result = 0;
            result ^= Name.GetHashCode();
            result ^= Caption.GetHashCode();
            result ^= MemberType.GetHashCode();
            result ^= FieldType.GetHashCode();
            result ^= HierarchyType.GetHashCode();
            result ^= LevelType.GetHashCode();

            result ^= NumberFormat.GetHashCode(); 

            result ^= IsCalculated.GetHashCode();

            result ^= FormatString == null ? 0 : FormatString.GetHashCode();
            result ^= ParentName == null ? 0 : ParentName.GetHashCode();

            // Null children are skipped. XOR makes child order irrelevant, which matches the
            // order-free child comparison in Equals.
            foreach (var member in Children.Where(member => member != null))
                result ^= member.GetHashCode();
            return result;
        }
    }
}
