/*
 * Describes one report filter on a required field name, with a value, an optional report option
 * title, a sort setting and a lookup-formula flag. An empty value reads back as "*", and an empty
 * title falls back to the field name. Equality and hashing therefore compare these defaults, not
 * the raw nulls. Setting a sort type, through the property or the constructor, also marks the
 * filter as a sort field.
 */
using System;

using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Scheduler
{
    class ReportFilter
    {
        #region Properties and Fields

        private string myValue;
        public string Field { get; }

        /// <summary>
        /// A null or empty value is replaced by "*" and stored on first read, so a filter built
        /// without a value equals one whose value is "*".
        /// </summary>
        public string Value
        {
            get
            {
                if (string.IsNullOrEmpty(myValue))
                {
                    myValue = "*";
                }
                return myValue;
            }
            set { myValue = value; }
        }

        public bool IsReportOption { get; set; }

        private string myReportOptionTitle;
        public string ReportOptionTitle
        {
            get
            {
                if (string.IsNullOrEmpty(myReportOptionTitle))
                {
                    myReportOptionTitle = Field;
                }
                return myReportOptionTitle;
            }
            set { myReportOptionTitle = value; }
        }

        public bool IsSortField { get; set; }

        private SortTypes mySortType;
        /// <summary>
        /// Any assignment, even of the default sort type, turns IsSortField on; only setting
        /// IsSortField directly turns it off.
        /// </summary>
        public SortTypes SortType
        {
            get { return mySortType; }
            set {
                mySortType = value;
                IsSortField = true;
            }
        }

        public bool HasLookupFormula { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The field is fixed once built; null or empty throws ArgumentException.
        /// </summary>
        public ReportFilter(string filterField)
        {
            if (string.IsNullOrEmpty(filterField))
            {
                throw new ArgumentException("A filter field cannot be null or empty.", "filterField");
            }

            Field = filterField;
        }

        /// <summary>
        /// Writes the backing field and the flag directly; Value still reads as "*" and
        /// HasLookupFormula stays false.
        /// </summary>
        public ReportFilter(string filterField, SortTypes sortType) : this(filterField)
        {
            mySortType = sortType;
            IsSortField = true;
        }

        /// <summary>
        /// Uses the field name as the option title, and HasLookupFormula defaults to true.
        /// </summary>
        public ReportFilter(string filterField, string value, bool isReportOption) : this(filterField, value, isReportOption, filterField) { }

        public ReportFilter(string filterField, string value, bool isReportOption, string reportOptionTitle, bool hasLookupFormula = true) : this(filterField)
        {
            myValue = value;
            myReportOptionTitle = reportOptionTitle;
            IsReportOption = isReportOption;
            HasLookupFormula = hasLookupFormula;
        }
        #endregion
        #region Equality Functions

        /// <summary>
        /// Field and Value compare through IsEquivalentTo; the title, the flags and the sort type
        /// must match exactly. Because the getters supply defaults, a null title compares as the
        /// field name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Return true if the fields match:
            ReportFilter filter = (ReportFilter)obj;

            if (!Field.IsEquivalentTo(filter.Field))
            {
                return false;
            }

            if (!Value.IsEquivalentTo(filter.Value))
            {
                return false;
            }

            if (IsReportOption != filter.IsReportOption)
            {
                return false;
            }

            if (ReportOptionTitle != filter.ReportOptionTitle)
            {
                return false;
            }

            if (IsSortField != filter.IsSortField)
            {
                return false;
            }

            if (mySortType != filter.SortType)
            {
                return false;
            }
            
            if(HasLookupFormula != filter.HasLookupFormula)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XOR of the hashes of the same members Equals compares, with the zero seed not changing
        /// the result. Value and ReportOptionTitle go through their getters, so a null value hashes
        /// as "*".
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            return hash ^ Field.GetHashCode() ^ Value.GetHashCode() ^ IsReportOption.GetHashCode() ^ ReportOptionTitle.GetHashCode() ^ IsSortField.GetHashCode() ^ mySortType.GetHashCode() ^ HasLookupFormula.GetHashCode();
        }

        #endregion
    }
}
