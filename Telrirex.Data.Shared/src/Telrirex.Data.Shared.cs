namespace Telrirex.Data.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Linq;
    using GartaDex;
    using GartaDex.Resources;
    using Regex = GartaDex.Regex;
    using System.Globalization;

    /// <summary>
    /// Specifies a GP G/L report query.
    /// </summary>
    [DataContract]
    internal class GpGLInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Gets or sets a value indicating the query type.
        /// </summary>
        [DataMember]
        public GpGLWhats What { get; set; }

        /// <summary>
        /// Gets or sets the account filter, which is a wildcard string (i.e. "100-*").
        /// </summary>
        /// <value>
        /// The account filter.
        /// </value>
        [DataMember]
        public string AccountFilter { get; set; }

        /// <summary>
        /// Gets or sets the start of the period range which will be queried.  This can be
        /// a year only, which will return the full year, or year and period which will be
        /// interpreted as inclusive.
        /// </summary>
        /// <value>
        /// The start period.
        /// </value>
        [DataMember]
        public GpGLPeriod StartPeriod { get; set; }

        /// <summary>
        /// Gets or sets the end of the period range which will be queried.  This can be
        /// a year only, which will return the full year, or year and period which will be
        /// interpreted as inclusive.
        /// </summary>
        /// <value>
        /// The end period.
        /// </value>
        [DataMember]
        public GpGLPeriod EndPeriod { get; set; }

        /// <summary>
        /// Gets or sets the GL category filter.
        /// </summary>
        /// <value>
        /// The category filter.
        /// </value>
        [DataMember]
        public string CategoryFilter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 1 filter.
        /// </summary>
        /// <value>
        /// The Segment 1 filter.
        /// </value>
        [DataMember]
        public string Segment1Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 2 filter.
        /// </summary>
        /// <value>
        /// The Segment 2 filter.
        /// </value>
        [DataMember]
        public string Segment2Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 3 filter.
        /// </summary>
        /// <value>
        /// The Segment 3 filter.
        /// </value>
        [DataMember]
        public string Segment3Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 4 filter.
        /// </summary>
        /// <value>
        /// The Segment 4 filter.
        /// </value>
        [DataMember]
        public string Segment4Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 5 filter.
        /// </summary>
        /// <value>
        /// The Segment 5 filter.
        /// </value>
        [DataMember]
        public string Segment5Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 6 filter.
        /// </summary>
        /// <value>
        /// The Segment 6 filter.
        /// </value>
        [DataMember]
        public string Segment6Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 7 filter.
        /// </summary>
        /// <value>
        /// The Segment 7 filter.
        /// </value>
        [DataMember]
        public string Segment7Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 8 filter.
        /// </summary>
        /// <value>
        /// The Segment 8 filter.
        /// </value>
        [DataMember]
        public string Segment8Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 9 filter.
        /// </summary>
        /// <value>
        /// The Segment 9 filter.
        /// </value>
        [DataMember]
        public string Segment9Filter { get; set; }

        /// <summary>
        /// Gets or sets the Segment 10 filter.
        /// </summary>
        /// <value>
        /// The Segment 10 filter.
        /// </value>
        [DataMember]
        public string Segment10Filter { get; set; }

        /// <summary>
        /// Gets or sets the budget filter.
        /// </summary>
        /// <value>
        /// The budget filter.
        /// </value>
        [DataMember]
        public string BudgetFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether unposted transactions should be included.
        /// </summary>
        /// <value>
        ///   <c>true</c> if unposted transactions should be included; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IncludeUnposted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the query should return transactions
        /// or summary values.
        /// </summary>
        /// <value>
        ///   <c>true</c> if transaction values should be returned; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ReturnTransactions { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpGLInfo"/> class.
        /// </summary>
        /// <param name="what">What.</param>
        public GpGLInfo(GpGLWhats what)
        {
            // Only What is taken from the caller. Both periods start null, meaning unbounded, and
            // ReturnTransactions starts false.
            What = what;

            // Initialize filters in case of custom USP implementations which don't
            // make these checks.
            AccountFilter = string.Empty;
            // String filters start empty rather than null, so consumers can read them without null
            // checks.
            CategoryFilter = string.Empty;
            Segment1Filter = string.Empty;
            Segment2Filter = string.Empty;
            Segment3Filter = string.Empty;
            Segment4Filter = string.Empty;
            Segment5Filter = string.Empty;
            Segment6Filter = string.Empty;
            Segment7Filter = string.Empty;
            Segment8Filter = string.Empty;
            Segment9Filter = string.Empty;
            Segment10Filter = string.Empty;
            BudgetFilter = string.Empty;
            IncludeUnposted = false;
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public GpGLInfo Clone()
        {
            // The filters are immutable strings, so assigning them shares nothing mutable with the
            // source.
            var result = new GpGLInfo(What)
            {
                AccountFilter = AccountFilter,
                BudgetFilter = BudgetFilter,
                CategoryFilter = CategoryFilter,
            };

            // Periods are mutable, so they are copied rather than shared. Otherwise, editing the
            // clone's bounds would change this instance.
            if (StartPeriod != null)
                result.StartPeriod = StartPeriod.Clone();

            if (EndPeriod != null)
                result.EndPeriod = EndPeriod.Clone();

            result.Segment1Filter = Segment1Filter;
            result.Segment2Filter = Segment2Filter;
            result.Segment3Filter = Segment3Filter;
            result.Segment4Filter = Segment4Filter;
            result.Segment5Filter = Segment5Filter;
            result.Segment6Filter = Segment6Filter;
            result.Segment7Filter = Segment7Filter;
            result.Segment8Filter = Segment8Filter;
            result.Segment9Filter = Segment9Filter;
            result.Segment10Filter = Segment10Filter;

            result.IncludeUnposted = IncludeUnposted;
            result.ReturnTransactions = ReturnTransactions;

            return result;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match is required, so a subclass instance is never equal to a GpGLInfo.
            if (null == obj || GetType() != obj.GetType())
            {
                return false;
            }

            var info = (GpGLInfo)obj;

            if (What != info.What)
            {
                return false;
            }

            // A null filter and a non-null filter are never equal, even when the non-null filter
            // is empty.
            if (AccountFilter == null ^ info.AccountFilter == null)
            {
                return false;
            }

            // String filters are compared with IsEquivalentTo rather than ==. This is done only
            // after the null check, because the call is made on this instance's value.
            if (AccountFilter != null && !AccountFilter.IsEquivalentTo(info.AccountFilter))
            {
                return false;
            }

            if (StartPeriod == null ^ info.StartPeriod == null)
            {
                return false;
            }

            // Periods compare by value through GpGLPeriod.Equals, not by reference.
            if (StartPeriod != null && !StartPeriod.Equals(info.StartPeriod))
            {
                return false;
            }

            if (EndPeriod == null ^ info.EndPeriod == null)
            {
                return false;
            }

            if (EndPeriod != null && !EndPeriod.Equals(info.EndPeriod))
            {
                return false;
            }

            if (CategoryFilter == null ^ info.CategoryFilter == null)
            {
                return false;
            }

            if (CategoryFilter != null && !CategoryFilter.IsEquivalentTo(info.CategoryFilter))
            {
                return false;
            }

            if (Segment1Filter == null ^ info.Segment1Filter == null)
            {
                return false;
            }

            if (Segment1Filter != null && !Segment1Filter.IsEquivalentTo(info.Segment1Filter))
            {
                return false;
            }

            if (Segment2Filter == null ^ info.Segment2Filter == null)
            {
                return false;
            }

            if (Segment2Filter != null && !Segment2Filter.IsEquivalentTo(info.Segment2Filter))
            {
                return false;
            }

            if (Segment3Filter == null ^ info.Segment3Filter == null)
            {
                return false;
            }

            if (Segment3Filter != null && !Segment3Filter.IsEquivalentTo(info.Segment3Filter))
            {
                return false;
            }

            if (Segment4Filter == null ^ info.Segment4Filter == null)
            {
                return false;
            }

            if (Segment4Filter != null && !Segment4Filter.IsEquivalentTo(info.Segment4Filter))
            {
                return false;
            }

            if (Segment5Filter == null ^ info.Segment5Filter == null)
            {
                return false;
            }

            if (Segment5Filter != null && !Segment5Filter.IsEquivalentTo(info.Segment5Filter))
            {
                return false;
            }

            if (Segment6Filter == null ^ info.Segment6Filter == null)
            {
                return false;
            }

            if (Segment6Filter != null && !Segment6Filter.IsEquivalentTo(info.Segment6Filter))
            {
                return false;
            }

            if (Segment7Filter == null ^ info.Segment7Filter == null)
            {
                return false;
            }

            if (Segment7Filter != null && !Segment7Filter.IsEquivalentTo(info.Segment7Filter))
            {
                return false;
            }

            if (Segment8Filter == null ^ info.Segment8Filter == null)
            {
                return false;
            }

            if (Segment8Filter != null && !Segment8Filter.IsEquivalentTo(info.Segment8Filter))
            {
                return false;
            }

            if (Segment9Filter == null ^ info.Segment9Filter == null)
            {
                return false;
            }

            if (Segment9Filter != null && !Segment9Filter.IsEquivalentTo(info.Segment9Filter))
            {
                return false;
            }

            if (Segment10Filter == null ^ info.Segment10Filter == null)
            {
                return false;
            }

            if (Segment10Filter != null && !Segment10Filter.IsEquivalentTo(info.Segment10Filter))
            {
                return false;
            }

            if (BudgetFilter == null ^ info.BudgetFilter == null)
            {
                return false;
            }

            if (BudgetFilter != null && !BudgetFilter.IsEquivalentTo(info.BudgetFilter))
            {
                return false;
            }

            if (IncludeUnposted != info.IncludeUnposted)
            {
                return false;
            }

            if (ReturnTransactions != info.ReturnTransactions)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Members are combined with XOR, so their order does not affect the result. A null
            // member contributes 0.
            return 0
                ^ What.GetHashCode()
                ^ (AccountFilter != null ? AccountFilter.GetHashCode() : 0)
                ^ (StartPeriod != null ? StartPeriod.GetHashCode() : 0)
                ^ (EndPeriod != null ? EndPeriod.GetHashCode() : 0)
                ^ (CategoryFilter != null ? CategoryFilter.GetHashCode() : 0)
                ^ (Segment1Filter != null ? Segment1Filter.GetHashCode() : 0)
                ^ (Segment2Filter != null ? Segment2Filter.GetHashCode() : 0)
                ^ (Segment3Filter != null ? Segment3Filter.GetHashCode() : 0)
                ^ (Segment4Filter != null ? Segment4Filter.GetHashCode() : 0)
                ^ (Segment5Filter != null ? Segment5Filter.GetHashCode() : 0)
                ^ (Segment6Filter != null ? Segment6Filter.GetHashCode() : 0)
                ^ (Segment7Filter != null ? Segment7Filter.GetHashCode() : 0)
                ^ (Segment7Filter != null ? Segment7Filter.GetHashCode() : 0)
                ^ (Segment8Filter != null ? Segment8Filter.GetHashCode() : 0)
                ^ (Segment9Filter != null ? Segment9Filter.GetHashCode() : 0)
                ^ (Segment10Filter != null ? Segment10Filter.GetHashCode() : 0)
                ^ (BudgetFilter != null ? BudgetFilter.GetHashCode() : 0)
                ^ IncludeUnposted.GetHashCode()
                ^ ReturnTransactions.GetHashCode()
                ;
        }
    }

    /// <summary>
    /// Specifie a period within GP.
    /// </summary>
    [DataContract]
    internal class GpGLPeriod : IExtensibleDataObject
    {
        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public static GpGLPeriod MaxValue
        {
            // A new instance is built on every read, so a caller that changes the returned bound
            // cannot alter later reads.
            get { return new GpGLPeriod { Year = 9999, Period = 999 }; }
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public static GpGLPeriod MinValue
        {
            // Also a fresh instance on every read, holding the smallest year and period accepted
            // as a bound.
            get { return new GpGLPeriod { Year = 1, Period = 1 }; }
        }

        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        /// <value>
        /// The period.
        /// </value>
        [DataMember]
        public int? Period { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>
        /// The year.
        /// </value>
        [DataMember]
        public int? Year { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [DataMember]
        public DateTime? Date { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public GpGLPeriod Clone()
        {
            // All three members are nullable value types, so this copy shares nothing with the
            // source.
            return new GpGLPeriod
            {
                Period = Period,
                Year = Year,
                Date = Date,
            };
        }

        /// <summary>
        /// Parses the specified period string.
        /// </summary>
        /// <param name="periodString">The period string.</param>
        /// <returns></returns>
        public static GpGLPeriod Parse(string periodString)
        {
            // A null periodString is not caught here. Only FormatException is translated.
            try
            {
                // A wildcard means no bound, and callers get null rather than a period.
                if (periodString.IsWildcardFilter())
                {
                    // This indicates the wilcard # or ####, which are
                    // equivalent to null.
                    return null;
                }

                // Year/period is tried first, so a four-digit value like "2024" is taken as a year
                // rather than as a serial date.
                GpGLPeriod result = ParseYearPeriod(periodString);

                if (result == null)
                    result = ParseDate(periodString);

                if (result != null)
                {
                    return result;
                }
            }
            catch (FormatException formatException)
            {
                // Any FormatException from parsing is rethrown as BelroTiaException, so callers
                // handle a single exception type.
                throw new BelroTiaException(formatException.Message, formatException);
            }

            // Neither parser recognized the text. Unparseable input always throws and never
            // returns null. Only a wildcard returns null.
            throw new BelroTiaException(string.Format(
                CultureInfo.CurrentCulture,
                StringResources.InvalidGpGLPeriodString,
                periodString));
        }

        /// <summary>
        /// Determines whether [specifies year] [the specified period].
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>
        /// 	<c>true</c> if [specifies year] [the specified period]; otherwise, <c>false</c>.
        /// </returns>
        public static bool SpecifiesYear(GpGLPeriod period)
        {
            if (period == null)
            {
                return false;
            }

            // Null periods are reported as specifying nothing, so callers can pass an unset bound
            // directly.
            return period.Year.HasValue;
        }

        /// <summary>
        /// Determines whether [specifies period] [the specified period].
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>
        /// 	<c>true</c> if [specifies period] [the specified period]; otherwise, <c>false</c>.
        /// </returns>
        public static bool SpecifiesPeriod(GpGLPeriod period)
        {
            if (period == null)
            {
                return false;
            }

            return period.Period.HasValue;
        }

        /// <summary>
        /// Determines whether [specifies year only] [the specified period].
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>
        /// 	<c>true</c> if [specifies year only] [the specified period]; otherwise, <c>false</c>.
        /// </returns>
        public static bool SpecifiesYearOnly(GpGLPeriod period)
        {
            // True for a year-only period such as "2024", which the query treats as the full year.
            return SpecifiesYear(period) && !SpecifiesPeriod(period);
        }

        /// <summary>
        /// Determines whether [specifies zero period] [the specified period].
        /// </summary>
        /// <param name="period">The period.</param>
        /// <returns>
        /// 	<c>true</c> if [specifies zero period] [the specified period]; otherwise, <c>false</c>.
        /// </returns>
        public static bool SpecifiesZeroPeriod(GpGLPeriod period)
        {
            if (SpecifiesPeriod(period))
            {
                // Period 0 is a valid, distinct value. A missing period is not treated as zero.
                return period.Period.Value == 0;
            }

            return false;
        }

        /// <summary>
        /// Parses the year period.
        /// </summary>
        /// <param name="periodString">The period string.</param>
        /// <returns></returns>
        private static GpGLPeriod ParseYearPeriod(string periodString)
        {
            GpGLPeriod result = null;

            // Four digits for the year, then optionally a run of non-digits and 1 to 3 digits for
            // the period. "2024" gives a year only. "2024-03" and "2024 P3" give Year 2024, Period
            // 3. "24-3" and "2024-1234" do not match.
            const string yearPeriodRegex = @"^(?<Year>[\d]{4})([\D]+(?<Period>[\d]{1,3}))?$";

            var match = Regex.Match(periodString, yearPeriodRegex);

            if (match.Success)
            {
                // The group holds exactly four digits, so the year is between 0 and 9999 and
                // parsing cannot overflow.
                result = new GpGLPeriod { Year = int.Parse(match.Groups["Year"].Value) };
                var grp = match.Groups["Period"];

                if (grp.Success)
                {
                    // The group holds only 1 to 3 digits, so int.Parse cannot fail here. The
                    // period is at most 999, which matches MaxValue.
                    result.Period = int.Parse(grp.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the date between.
        /// </summary>
        /// <param name="periodString">The period string.</param>
        /// <returns></returns>
        private static GpGLPeriod ParseDate(string periodString)
        {
            // Three digit runs separated by non-digit runs, such as "3/15/2024", are read as date
            // text. Anything else is tried as a serial date number.
            const string dateRegex = @"^[\d]+[\D]+[\d]+[\D]+[\d]+$";

            GpGLPeriod period = null;
            DateTime date;

            if (Regex.IsMatch(periodString, dateRegex))
            {
                if (DateUtility.TryParseDate(periodString, out date))
                {
                    period = new GpGLPeriod { Date = date };
                }
            }
            else if (DateUtility.TryParseSerialDate(periodString, out date))
            {
                period = new GpGLPeriod { Date = date };
            }

            return period;
        }

        /// <summary>
        /// Determines if one year is less than another.
        /// </summary>
        /// <param name="year1">The year1.</param>
        /// <param name="year2">The year2.</param>
        /// <returns></returns>
        private static bool YearsLessThan(int? year1, int? year2)
        {
            // A missing year sorts before any present year: (null, 2024) is true and (2024, null)
            // is false. Two missing years are not less. The default(int) fallback only keeps the
            // comparison defined. The HasValue checks decide the result when values are missing.
            return ((year1 ?? default(int)) < (year2 ?? default(int))
                && year1.HasValue && year2.HasValue)
                || (year1 == null && year2 != null);
        }

        /// <summary>
        /// Determines if one period is less than another.
        /// </summary>
        /// <param name="period1">The period1.</param>
        /// <param name="period2">The period2.</param>
        /// <returns></returns>
        private static bool PeriodsLessThan(int? period1, int? period2)
        {
            // Both present: a plain numeric comparison, so (3, 5) is true. Both missing: false.
            // Exactly one missing: always true, in either argument order. That makes a year-only
            // bound and a year-and-period bound of the same year each count as less than the
            // other.
            if ((period1 == null) == (period2 == null))
            {
                return (period1 ?? default(int)) < (period2 ?? default(int))
                       && period1 != null && period2 != null;
            }

            // If one period is null, force to true
            return true;
        }

        /// <summary>
        /// Determines if one year is greater than another.
        /// </summary>
        /// <param name="year1">The year1.</param>
        /// <param name="year2">The year2.</param>
        /// <returns></returns>
        private static bool YearsGreaterThan(int? year1, int? year2)
        {
            // A present year is greater than a missing one: (2024, null) is true. Two missing
            // years are not greater.
            return ((year1 ?? default(int)) > (year2 ?? default(int))
                && year1.HasValue && year2.HasValue)
                || (year2 == null && year1 != null);
        }

        /// <summary>
        /// Determines if one period is greater than another.
        /// </summary>
        /// <param name="period1">The period1.</param>
        /// <param name="period2">The period2.</param>
        /// <returns></returns>
        private static bool PeriodsGreaterThan(int? period1, int? period2)
        {
            // Same shape as PeriodsLessThan. Exactly one missing period gives true in either
            // order. Both missing gives false.
            if ((period1 == null) == (period2 == null))
            {
                return (period1 ?? default(int)) > (period2 ?? default(int))
                       && period1 != null && period2 != null;
            }

            // If one period is null, force to true
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so a derived instance never equals a base
            // instance.
            if (null == obj || GetType() != obj.GetType())
            {
                return false;
            }

            var info = (GpGLPeriod)obj;

            // A present value never equals a missing one. Each member must be either present on
            // both sides with the same value or missing on both.
            if (Period == null ^ info.Period == null)
            {
                return false;
            }

            if (Period != null && Period != info.Period)
            {
                return false;
            }

            if (Year == null ^ info.Year == null)
            {
                return false;
            }

            if (Year != null && Year != info.Year)
            {
                return false;
            }

            if (Date == null ^ info.Date == null)
            {
                return false;
            }

            if (Date != null && Date != info.Date)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // A missing member contributes 0 to the hash, consistent with Equals treating two
            // missing values as equal.
            return 0
                ^ (!Year.HasValue ? 0 : Year.Value)
                ^ (!Period.HasValue ? 0 : Period.Value)
                ^ (!Date.HasValue ? 0 : Date.Value.GetHashCode());
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="period1">The period1.</param>
        /// <param name="period2">The period2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <(GpGLPeriod period1, GpGLPeriod period2)
        {
            // Ordering rules for two non-null periods. An undated period sorts before a dated one.
            // Two undated periods compare by year, and then by period when the years match. Two
            // dated periods compare by date. Examples: 2023 < 2024; 2024-3 < 2024-5; a year-only
            // 2024 against 2024-5 is less in either order, because PeriodsLessThan treats a
            // missing period as less. A dated period against an undated one falls through to
            // false.
            if (period1 != null && period2 != null)
            {
                // This is an invalid scenario but default to true in an attempt
                // to force correct query behavior in callers.

                // If both dates are non-null then the years are also non-null.
                if ((period1.Date == null && period2.Date == null && (YearsLessThan(period1.Year, period2.Year))
                        || (period1.Date == null && period2.Date == null && (period1.Year == period2.Year)
                                && (PeriodsLessThan(period1.Period, period2.Period)))
                        || (period1.Date == null && period2.Date != null)))
                {
                    return true;
                }

                // Compare dates.
                if (period1.Date != null && period2.Date != null)
                {
                    return period1.Date < period2.Date;
                }
            }
            // Else if one period's length is null but not the other
            else if (period1 == null ^ period2 == null)
            {
                // Exactly one operand is null, so the result is true whichever side the null is
                // on. Both null gives false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="period1">The period1.</param>
        /// <param name="period2">The period2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >(GpGLPeriod period1, GpGLPeriod period2)
        {
            // Mirror of operator <, with one difference: when exactly one operand is null, the
            // result is always false, not true. So for mixed nulls, a < b and a > b do not simply
            // swap.
            if (period1 != null && period2 != null)
            {
                // This is an invalid scenario but default to true in an attempt
                // to force correct query behavior in callers.

                // If both dates are non-null then the years are also non-null.
                if ((period1.Date == null && period2.Date == null && (YearsGreaterThan(period1.Year, period2.Year))
                        || (period1.Date == null && period2.Date == null && (period1.Year == period2.Year)
                                && (PeriodsGreaterThan(period1.Period, period2.Period)))
                        || (period2.Date == null && period1.Date != null)))
                {
                    return true;
                }

                // Compare dates.
                if (period2.Date != null && period1.Date != null)
                {
                    return period1.Date > period2.Date;
                }
            }
            // Else if one period's length is null but not the other
            else if (period1 == null ^ period2 == null)
            {
                // A null on either side never compares greater.
                return false;
            }

            return false;
        }
    }

    /// <summary>
    /// Specifies a collection of filters to use in links affecting data access modules.
    /// </summary>
    [DataContract]
    internal class LinkFilterCollection : CollectionBase<LinkFilterInfo>
    {
        /// <summary>
        /// Specifies the link filter XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlLinkFilterElement = "linkFilter";

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkFilterCollection"/> class.
        /// </summary>
        public LinkFilterCollection()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkFilterCollection"/> class.
        /// </summary>
        /// <param name="linkFilters">A collection of link filters to be copied into this collection.</param>
        public LinkFilterCollection(IEnumerable<LinkFilterInfo> linkFilters)
            : base(linkFilters)
        {
        }

        /// <summary>
        /// Loads this instance from the specified XML element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Existing members are removed first, so loading replaces the contents rather than
            // appending to them.
            Clear();

            // Only direct children named linkFilter in the TalbeTia namespace are read. Other
            // children and deeper descendants are ignored.
            foreach (var linkFilterElement in element.Elements(XName.Get(
                XmlLinkFilterElement, BelroTiaNamespaces.TalbeTia)))
            {
                Add(LinkFilterInfo.LoadXml(linkFilterElement));
            }
        }

        /// <summary>
        /// Converts to this collection to an XML element.
        /// </summary>
        /// <param name="name">The name to be assigned to the root XML element for the resulting XML
        /// elements tree.</param>
        /// <param name="namespaceName">The XML namespace associated with the XML elements.</param>
        /// <returns>An <see cref="XElement"/> instances containing the collection members.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> or <paramref name="namespaceName"/>
        /// are <see langword="null"/> or empty.</exception>
        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!string.IsNullOrEmpty(namespaceName))
            {
                // Each member is always written as linkFilter in the TalbeTia namespace, whatever
                // namespaceName the root uses. This matches what LoadXml reads.
                return new XElement(XName.Get(name, namespaceName), this.List.Select(
                    linkFilter => linkFilter.ToElement(XmlLinkFilterElement, BelroTiaNamespaces.TalbeTia)));
            }

            // Reached only when namespaceName is null or empty. An empty name is reported the same
            // way as a null one.
            throw new ArgumentNullException("namespaceName");
        }
    }

    /// <summary>
    /// Specifies criteria to be used in links affecting data access modules.
    /// </summary>
    [DataContract]
    internal class LinkFilterInfo : ICloneable, IExtensibleDataObject
    {
        /// <summary>
        /// Specifies the link table XML attribute name.
        /// </summary>
        // Do not localize.
        private const string XmlLinkTableAttribute = "linkTable";

        /// <summary>
        /// Specifies the inclusive XML attribute name.
        /// </summary>
        // Do not localize.
        private const string XmlIsInclusiveAttribute = "isInclusive";

        /// <summary>
        /// Specifies the string filters XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlStringFiltersElement = "stringFilters";

        /// <summary>
        /// Specifies the link fields XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlLinkFieldsElement = "linkFields";

        /// <summary>
        /// Specifies the key fields XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlKeyFieldsElement = "keyFields";

        /// <summary>
        /// Specifies the fields XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlFieldsElement = "fields";

        /// <summary>
        /// Specifies the nested link XML element name.
        /// </summary>
        // Do not localize.
        private const string XmlNestedLinkElement = "nestedLink";

        /// <summary>
        /// Specifies the link table.
        /// </summary>
        // Specifies tableName for link criteria.
        [DataMember]
        private string myLinkTable;

        /// <summary>
        /// Specifies the string filters.
        /// </summary>
        [DataMember]
        private StringFilterCollection myStringFilters;

        /// <summary>
        /// Specifies the special filters.
        /// </summary>
        [DataMember]
        private SpecialFilterCollection mySpecialFilters;

        /// <summary>
        /// Specifies the link fields.
        /// </summary>
        // Specifies fields to which the filter applies.
        [DataMember]
        private StringFilterCollection myLinkFields;

        /// <summary>
        /// Specifies the key fields.
        /// </summary>
        // Numbers of specialLinkFields which contain keys to be linked.
        [DataMember]
        private FieldCollection myKeyFields;

        /// <summary>
        /// Specifies the id's of specialLinkFields which appear in the report.
        /// </summary>
        [DataMember]
        private SpecialFieldCollection myFields;

        /// <summary>
        /// Specifies nested <b>linkCriteria</b>.
        /// </summary>
        [DataMember]
        private LinkFilterCollection myNestedLinks;

        /// <summary>
        /// A group of joinTables.  One or more.
        /// </summary>
        [DataMember]
        private TableJoinCollection myJoinTables;

        /// <summary>
        /// Gets or sets the name of the table to which this instance applies.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        public string LinkTable
        {
            get
            {
                // Backing fields may be null after data-contract deserialization, which does not
                // run field initializers. The getters therefore create the value on first read and
                // never return null.
                return this.myLinkTable ?? (this.myLinkTable = string.Empty);
            }

            set
            {
                this.myLinkTable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this link corresponds to link table 
        /// that is an indexed view
        /// </summary>
        /// <value><see langword="true"/> if the table referred  to by the linkFilter
        /// represents an indexed view in the GP database; otherwise <see langword="false"/>.
        /// </value>
        [DataMember]
        public bool TableIsIndexedView { get; set; }

        /// <summary>
        /// Gets the string filters.
        /// </summary>
        /// <value>
        /// The string filters.
        /// </value>
        public StringFilterCollection StringFilters
        {
            get
            {
                // Lazily created so callers can add to the collection without first checking it
                // exists.
                return this.myStringFilters ?? (this.myStringFilters = new StringFilterCollection());
            }
        }

        /// <summary>
        /// Gets the special request argument IDs.
        /// </summary>
        /// <value>
        /// The special request argument IDs.
        /// </value>
        public SpecialFilterCollection SpecialFilters
        {
            get
            {
                return this.mySpecialFilters ?? (this.mySpecialFilters = new SpecialFilterCollection());
            }
        }

        /// <summary>
        /// Gets the link fields.
        /// </summary>
        /// <value>
        /// The link fields.
        /// </value>
        public StringFilterCollection Links
        {
            get
            {
                return this.myLinkFields ?? (this.myLinkFields = new StringFilterCollection());
            }
        }

        /// <summary>
        /// Gets the key fields.
        /// </summary>
        /// <value>
        /// The key fields.
        /// </value>
        public FieldCollection KeyFields
        {
            get
            {
                return this.myKeyFields ?? (this.myKeyFields = new FieldCollection());
            }
        }

        /// <summary>
        /// Gets the special fields.
        /// </summary>
        /// <value>
        /// The special fields.
        /// </value>
        public SpecialFieldCollection Fields
        {
            get
            {
                return this.myFields ?? (this.myFields = new SpecialFieldCollection());
            }
        }

        /// <summary>
        /// Gets the nested links.
        /// </summary>
        /// <value>
        /// The nested links.
        /// </value>
        public LinkFilterCollection NestedLinks
        {
            get
            {
                return this.myNestedLinks ?? (this.myNestedLinks = new LinkFilterCollection());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [IsInclusive].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [IsInclusive]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsInclusive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should also
        /// filter with matching blanks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should also filter for matching
        ///   blank entries; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool MatchesBlanks { get; set; }

        /// <summary>
        /// Gets the join tables collection.
        /// </summary>
        /// <value>
        /// The join tables collection.
        /// </value>
        public TableJoinCollection JoinTables
        {
            get
            {
                return this.myJoinTables ?? (this.myJoinTables = new TableJoinCollection());
            }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="element">The element.</param>
        public static LinkFilterInfo LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Both attributes are required. A missing attribute fails when its Value is read, and
            // an isInclusive value that is not a valid Boolean makes bool.Parse throw
            // FormatException.
            var info = new LinkFilterInfo
            {
                LinkTable = element.Attribute(XmlLinkTableAttribute).Value,
                IsInclusive = bool.Parse(element.Attribute(XmlIsInclusiveAttribute).Value),
            };

            var stringFiltersElement = element.Element(XName.Get(
                XmlStringFiltersElement, BelroTiaNamespaces.TalbeTia));

            info.StringFilters.LoadXml(stringFiltersElement);

            var linkFieldsElement = element.Element(XName.Get(
                XmlLinkFieldsElement, BelroTiaNamespaces.TalbeTia));

            info.Links.LoadXml(linkFieldsElement);

            var keyFieldsElement = element.Element(XName.Get(XmlKeyFieldsElement, BelroTiaNamespaces.TalbeTia));

            info.KeyFields.LoadXml(keyFieldsElement);

            var specialLinkFieldsElement = element.Element(XName.Get(
                XmlFieldsElement, BelroTiaNamespaces.TalbeTia));

            info.Fields.LoadXml(specialLinkFieldsElement);

            // Only the first nestedLink child is read, and it is loaded recursively. Nesting depth
            // in the XML therefore becomes a chain of single nested links.
            var subLinkCriteriaElement = element.Element(XName.Get(
                XmlNestedLinkElement, BelroTiaNamespaces.TalbeTia));

            if (subLinkCriteriaElement != null)
            {
                // The result goes into the lazily created NestedLinks, which starts empty for a
                // new instance.
                info.NestedLinks.Add(LoadXml(subLinkCriteriaElement));
            }

            return info;
        }

        /// <summary>
        /// Determines whether part of this instance has fields.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has fields; otherwise, <c>false</c>.
        /// </returns>
        public bool HasFields()
        {
            // Searches the nested chain recursively, so a field anywhere below this link counts.
            return this.Fields.Count > 0
                || this.NestedLinks.Any(nestedLink => nestedLink.HasFields());
        }

        /// <summary>
        /// Determines whether the specified id contains link id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified id contains link id; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsLinkField(string id)
        {
            bool isSum;
            // Overload for callers that only need presence. The Sum flag is discarded.
            return ContainsLinkField(id, out isSum);
        }

        /// <summary>
        /// Determines whether the specified id contains link id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified id contains link id; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsLinkField(string id, out bool isSum)
        {
            isSum = false;
            // The first field with a matching Id decides the result. isSum is true only when that
            // field's type is Sum.
            SpecialFieldInfo special = this.Fields.FirstOrDefault(f => f.Id == id);
            if (special != null)
            {
                isSum = special.Type == SpecialFieldType.Sum;
                return true;
            }

            // Nested links are searched depth-first in collection order. isSum comes from the link
            // that holds the match.
            foreach (LinkFilterInfo nestedLink in this.NestedLinks)
            {
                if (nestedLink.ContainsLinkField(id, out isSum))
                {
                    return true;
                }
            }

            // When nothing matches, isSum is left false. A nested search that fails also sets it
            // to false.
            return false;
        }

        /// <summary>
        /// Converts to this instance to an XML element.
        /// </summary>
        /// <param name="name">The name to be assigned to the root XML element for the resulting XML
        /// elements tree.</param>
        /// <param name="namespaceName">The XML namespace associated with the XML elements.</param>
        /// <returns>An <see cref="XElement"/> instances containing the XML data related to an instance
        /// of the <see cref="LinkFilterInfo"/> class.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="name"/> or <paramref name="namespaceName"/>
        /// are <see langword="null"/> or empty.</exception>
        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            // The isInclusive attribute is written from a bool, so the text is one that bool.Parse
            // in LoadXml accepts.
            var element = new XElement(XName.Get(name, namespaceName),
                new XAttribute(XmlLinkTableAttribute, this.LinkTable),
                new XAttribute(XmlIsInclusiveAttribute, this.IsInclusive),
                this.StringFilters.ToElement(XmlStringFiltersElement, namespaceName),
                this.Links.ToElement(XmlLinkFieldsElement, namespaceName),
                this.KeyFields.ToElement(XmlKeyFieldsElement, namespaceName),
                this.Fields.ToElement(XmlFieldsElement, namespaceName));

            // Only the first nested link is written, as one nestedLink child. This is the same
            // shape LoadXml reads back.
            if (this.NestedLinks.Any())
            {
                element.Add(this.NestedLinks.First().ToElement(XmlNestedLinkElement, namespaceName));
            }

            return element;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // As with the other types, the exact runtime type must match.
            if (null == obj || GetType() != obj.GetType())
            {
                return false;
            }

            var info = (LinkFilterInfo)obj;

            // LinkTable never returns null, so IsEquivalentTo is always called on a non-null
            // string.
            if (!LinkTable.IsEquivalentTo(info.LinkTable))
            {
                return false;
            }

            if (!this.StringFilters.Equals(info.StringFilters))
            {
                return false;
            }

            if (!this.SpecialFilters.Equals(info.SpecialFilters))
            {
                return false;
            }

            if (!this.Links.Equals(info.Links))
            {
                return false;
            }

            if (!this.KeyFields.Equals(info.KeyFields))
            {
                return false;
            }

            if (!this.NestedLinks.Equals(info.NestedLinks))
            {
                return false;
            }

            if (!this.Fields.Equals(info.Fields))
            {
                return false;
            }

            if (this.IsInclusive != info.IsInclusive)
            {
                return false;
            }

            if (this.MatchesBlanks != info.MatchesBlanks)
            {
                return false;
            }

            if (TableIsIndexedView != info.TableIsIndexedView)
            {
                return false;
            }
            if (!this.JoinTables.Equals(info.JoinTables))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The collection getters create empty collections, so no member here is null. Reading
            // them for the hash can allocate those collections.
            return 0
                ^ this.LinkTable.GetHashCode()
                ^ this.StringFilters.GetHashCode()
                ^ this.SpecialFilters.GetHashCode()
                ^ this.Links.GetHashCode()
                ^ this.KeyFields.GetHashCode()
                ^ this.Fields.GetHashCode()
                ^ this.IsInclusive.GetHashCode()
                ^ this.MatchesBlanks.GetHashCode()
                ^ this.NestedLinks.GetHashCode()
                ^ this.TableIsIndexedView.GetHashCode()
                ^ this.JoinTables.GetHashCode();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            var clone = new LinkFilterInfo();

            // Key fields go through their own Clone. Nested links are cloned recursively, so
            // editing them does not reach the source tree.
            clone.KeyFields.AddRange(this.KeyFields.Clone());
            this.Links.CopyTo(clone.Links);

            clone.LinkTable = this.LinkTable;
            this.StringFilters.CopyTo(clone.StringFilters);
            this.SpecialFilters.CopyTo(clone.SpecialFilters);
            // Field and join-table items are added as they are, so the clone and the source share
            // those item objects.
            clone.Fields.AddRange(this.Fields);
            clone.NestedLinks.AddRange(this.NestedLinks.Select(nestedLink => (LinkFilterInfo)nestedLink.Clone()));
            clone.IsInclusive = this.IsInclusive;
            clone.MatchesBlanks = this.MatchesBlanks;
            clone.TableIsIndexedView = this.TableIsIndexedView;
            clone.JoinTables.AddRange(this.JoinTables);

            return clone;
        }
    }

    internal static class NavGLUtility
    {
        public static GLQueryTypes ParseQueryType(string value)
        {
            // Empty or null text selects Balance. Any other text must name a GLQueryTypes member.
            var result = string.IsNullOrEmpty(value)
                ? GLQueryTypes.Balance
                : JetTags.ParseEnumValue(value, GLQueryTypes.Unknown);

            // Unknown is the fallback for unrecognized text. It is rejected here, so callers never
            // receive it.
            if (result == GLQueryTypes.Unknown)
            {
                throw new InvalidWhatArgumentException(value);
            }

            return result;
        }
    }
}
