/*
 * Pairs a field with a typed filter value and three flags: upper limit required, time filter and
 * code filter. Equality and hashing cover the field, the value and all three flags.
 */
using GartaDex;
using System;

namespace Telrirex.Data
{
    internal class FilterInfo<T>
    {
        public virtual FieldInfo Field { get; protected set; }

        public T Value { get; set; }

        /// <summary>
        /// True only for string values that contain '*' or '?' and that the IsWildcardFilter
        /// extension does not accept. For any other T it is always false.
        /// </summary>
        public Boolean ContainsWildcard
        {
            get { return typeof(T) == typeof(String) && !(this.Value as String).IsWildcardFilter() && ((this.Value as String).Contains("*") || (this.Value as String).Contains("?")); }
        }

        public Boolean UpperLimitRequired { get; private set; }

        public Boolean IsTimeFilter { get; private set; }

        public Boolean IsCodeFilter { get; }

        /// <summary>
        /// Both field and value must be non-null. For a value type T the null check never fires.
        /// </summary>
        public FilterInfo(FieldInfo field, T value, Boolean upperLimitRequired = false, Boolean isTimeFilter = false, Boolean isCodeFilter = false)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Field = field;
            this.Value = value;
            this.UpperLimitRequired = upperLimitRequired;
            this.IsTimeFilter = isTimeFilter;
            this.IsCodeFilter = isCodeFilter;
        }

        /// <summary>
        /// Leaves Field null and Value at its default, so a derived type must set them before
        /// Equals, GetHashCode or ToString are used.
        /// </summary>
        protected FilterInfo()
        {
        }

        /// <summary>
        /// Both objects must have the same runtime type, and the value, field and all three flags
        /// must match.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            FilterInfo<T> filterInfo = (FilterInfo<T>)obj;
            if (!this.Value.Equals(filterInfo.Value))
            {
                return false;
            }

            if (!this.Field.Equals(filterInfo.Field))
            {
                return false;
            }

            if (this.UpperLimitRequired != filterInfo.UpperLimitRequired)
            {
                return false;
            }

            if (this.IsTimeFilter != filterInfo.IsTimeFilter)
            {
                return false;
            }

            if (this.IsCodeFilter != filterInfo.IsCodeFilter)
            {
                return false;
            }

            return true;
        }

        public override Int32 GetHashCode()
        {
            return 0 ^ this.Field.GetHashCode() ^ this.Value.GetHashCode() ^ this.UpperLimitRequired.GetHashCode() ^ this.IsTimeFilter.GetHashCode() ^
                this.IsCodeFilter.GetHashCode();
        }

        /// <summary>
        /// Gives "Name, Value" and appends the upper-limit note, e.g. "Amount, 100, Upper Limit
        /// Required". The time and code flags are not shown.
        /// </summary>
        public override String ToString()
        {
            String value = String.Format("{0}, {1}", this.Field.Name, this.Value.ToString());
            if (this.UpperLimitRequired)
            {
                value = String.Format("{0}, Upper Limit Required", value);
            }

            return value;
        }
    }
}
