using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using MemberType = Telrirex.Services.Shared.Models.MemberType;
using MemberNumberFormat = Telrirex.Services.Shared.Models.MemberNumberFormat;
using HierarchyType = Telrirex.Services.Shared.Models.HierarchyType;


namespace Telrirex.Data.Cubes
{
    [DebuggerDisplay("{Name}:{MemberType}")]
    internal class CubeMemberInfo : FieldInfo
    {

        private CubeMemberCollection myChildren;
        private string myShortName;
        private string myShortDisplayName;

        private CubeMemberCollection PrivateChildren
        {
            // Lazy fallback; the constructor also creates the collection, so this only matters
            // while base construction runs.
            get { return myChildren ?? (myChildren = new CubeMemberCollection()); }
        }

        // Gets the type of the member.
        public MemberType MemberType { get; private set; }

        // Gets the hierarchy type of the member.
        public HierarchyType HierarchyType { get; private set; }

        // Gets the child members of this member.
        public IEnumerable<CubeMemberInfo> Children
        {
            get { return PrivateChildren; }
        }

        // Gets the parent of the member; returns null if there is no parent.
        public CubeMemberInfo Parent { get; private set; }

        // Gets the short name for the member, in '[dimension].[hierarchy].[attribute]' format, with parent names
        // prepended only where needed for uniqueness.
        private string ShortName
        {
            get
            {
                // Cached on first use; an empty computed name would be rebuilt on every access.
                if (string.IsNullOrEmpty(myShortName))
                    SetShortName();
                return myShortName;
            }
            set { myShortName = value; }
        }

        // ShortName without brackets, for display purposes.
        public override string DisplayName
        {
            get { return ShortDisplayName; }
        }

        // ShortName with the brackets removed.
        private string ShortDisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(myShortDisplayName))
                    SetShortName();
                return myShortDisplayName;
            }
            set { myShortDisplayName = value; }
        }

        // Gets the folder path used for organizing the metadata tree in the new Visual or Excel modeler.
        public string Folder { get; set; }

        // Determines if this field is a calculated field or not.
        public bool IsCalculated { get; private set; }

        // Gets the name for the member, which is not unique. Unique members are absolute references to the member, including all 
        // parents that have a field with the same non-unique name to the current field. As such, an absolute path is built for 
        // each unique member. Compared to MDX Name, which is the same as NonUniqueName (in DimensionInternalName format), Name is
        // enclosed in brackets. Example: 
        //      [brand_kind].[sub_brand_name].[sub_brand_name]
        public string NonUniqueName { get; private set; }

        // Gets or sets the cube tuple number format information.
        public MemberNumberFormat NumberFormat { get; set; }

        // The cube tuple format string e.g. "#,##0.00"
        public string FormatString { get; set; }

        // Initializes a new instance of CubeFieldInfo.
        public CubeMemberInfo(string uniqueName, string name, string caption, int fieldType, MemberType memberType, HierarchyType hierarchyType = HierarchyType.Attribute, CubeMemberInfo parent = null, bool isCalculated = false, MemberNumberFormat numberFormat = MemberNumberFormat.GeneralNumber, string formatString = null)
            : base(uniqueName, caption, fieldType)
        {
            NonUniqueName = name;
            Parent = parent;
            if (parent != null)
            {
                // Registering with the parent in the constructor makes a child visible before its
                // own fields are set.
                Parent.PrivateChildren.Add(this);
            }
            MemberType = memberType;
            HierarchyType = hierarchyType;
            IsCalculated = isCalculated;
            NumberFormat = numberFormat;
            FormatString = formatString;
            myChildren = new CubeMemberCollection();
        }

        /// <summary>
        /// Equality and hashing use only Name, so this class works as a dictionary key (see
        /// CubeResultMembersCollection).
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            // If parameter cannot be cast to Field return false.
            CubeMemberInfo member = (CubeMemberInfo)obj;

            // Return true if the fields match:
            return this.Name.Equals(member.Name);
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return ShortName;
        }

        // Constructs and cleans shortName from the member, its parent, and all its parents.
        private void SetShortName()
        {
            // Measures are the same as their Name
            if (MemberType == MemberType.Measure)
            {
                // Measures keep their full Name; only non-measures get the '[parent].[name]' short
                // form.
                ShortName = Name;
            }
            else
            {
                var shortName = new StringBuilder("[" + NonUniqueName + "]");
                PrependParentName(this, shortName, false);
                ShortName = shortName.ToString();
            }
            // E.g. '[time].[quarter].[month_of_year]' displays as 'time.quarter.month_of_year'.
            ShortDisplayName = ShortName.Replace("[", "").Replace("]", "");
        }

        // Appends shortName with all parents' NonUniqueNames if the parent has more than one levels, this is due to a key conflict.
        // For example, [time].[month_of_year] and [time].[quarter].[month_of_year]. Requires parent's names for uniqueness because
        // MDX requires that all levels be unique.
        private void PrependParentName(CubeMemberInfo member, StringBuilder shortName, bool alwaysPrepend)
        {
            // Stop when root (no parent) reached
            if (member.Parent == null)
                return;

            // Normally, only unnamed levels have a key conflict with their parent tables. If the parent Name is the NonUniqueName
            // then there is no key conflict. But, if there are multiple levels in the table level hierarchy then there is
            // always a key conflict. The key conflict prevents calling a unique level, so we have to prepend the parent name.
            if (alwaysPrepend || member.NonUniqueName != member.Parent.NonUniqueName || member.Parent.PrivateChildren.Count > 1)
            {
                // Prepend with parent's NonUniqueName then continue prepending all parents' names until root is reached
                shortName.Insert(0, "[" + member.Parent.NonUniqueName + "].");
                PrependParentName(member.Parent, shortName, true);
                return;
            }

            // If no prepend necessary, continue with parent
            PrependParentName(member.Parent, shortName, false);
        }
    }
}
