/*
 * Describes one field's part in a report: an optional filter value, whether it is offered as a
 * report option and under what title, whether and how it sorts, and a lookup-formula flag. Every
 * constructor chains to the single-field one, which rejects a null or empty field, so Field is
 * always set. Value and ReportOptionTitle fill in defaults when they are read. Equals and
 * GetHashCode read through those properties, so a filter left unset and one set to the default
 * compare equal.
 */
using System;

using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.ReportWizard
{
    internal class ReportFilter
    {
        private string myValue;
        private string myReportOptionTitle;
        private SortTypes mySortType;

        public ReportFilter(string filterField)
        {
            if (string.IsNullOrEmpty(filterField))
            {
                throw new ArgumentException("A filter field cannot be null or empty.", "filterField");
            }

            Field = filterField;
        }

        public ReportFilter(string filterField, SortTypes sortType)
            : this(filterField)
        {
            // Only this constructor and the SortType setter turn IsSortField on; the other
            // constructors leave it false.
            mySortType = sortType;
            IsSortField = true;
        }

        /// <summary>
        /// Shortcut for the full constructor, with the title equal to the field and
        /// HasLookupFormula true.
        /// </summary>
        public ReportFilter(string filterField, string value, bool isReportOption)
            : this(filterField, value, isReportOption, filterField, true)
        {
        }

        public ReportFilter(string filterField, string value, bool isReportOption, string reportOptionTitle, bool hasLookupFormula = true)
            : this(filterField)
        {
            myValue = value;
            myReportOptionTitle = reportOptionTitle;
            IsReportOption = isReportOption;
            HasLookupFormula = hasLookupFormula;
        }

        public string Field { get; }

        public string Value
        {
            get
            {
                // Null and empty both read back as "*", and the getter stores it, so later reads
                // and Equals see "*" too; setting "" and then reading gives "*".
                if (string.IsNullOrEmpty(myValue))
                {
                    myValue = "*";
                }

                return myValue;
            }

            set { myValue = value; }
        }

        public bool IsReportOption { get; set; }

        public string ReportOptionTitle
        {
            get
            {
                // An unset or empty title falls back to Field and is stored; for example, a filter
                // on "Amount" with no title reads "Amount".
                if (string.IsNullOrEmpty(myReportOptionTitle))
                {
                    myReportOptionTitle = Field;
                }

                return myReportOptionTitle;
            }

            set { myReportOptionTitle = value; }
        }

        public bool IsSortField { get; set; }

        public SortTypes SortType
        {
            get { return mySortType; }

            set
            {
                // Assigning any sort type, even the default value, marks the filter as a sort
                // field; turning sorting off goes through the IsSortField setter.
                mySortType = value;
                IsSortField = true;
            }
        }
        #region Equality Members

        public bool HasLookupFormula { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj) || GetType() != obj.GetType())
            {
                return false;
            }

            ReportFilter other = (ReportFilter)obj;

            // Field and Value are compared with IsEquivalentTo, while ReportOptionTitle below uses
            // plain string equality.
            if (!Field.IsEquivalentTo(other.Field))
            {
                return false;
            }

            if (!Value.IsEquivalentTo(other.Value))
            {
                return false;
            }

            if (IsReportOption != other.IsReportOption)
            {
                return false;
            }

            if (ReportOptionTitle != other.ReportOptionTitle)
            {
                return false;
            }

            if (IsSortField != other.IsSortField)
            {
                return false;
            }

            return SortType == other.SortType && HasLookupFormula == other.HasLookupFormula;
        }

        public override int GetHashCode()
        {
            // XOR of every member that Equals compares; it reads Value and ReportOptionTitle, so
            // it may store their defaults as a side effect.
            return 0
                   ^ Field.GetHashCode()
                   ^ Value.GetHashCode()
                   ^ IsReportOption.GetHashCode()
                   ^ ReportOptionTitle.GetHashCode()
                   ^ IsSortField.GetHashCode()
                   ^ SortType.GetHashCode()
                   ^ HasLookupFormula.GetHashCode();
        }

        #endregion
    }
}
