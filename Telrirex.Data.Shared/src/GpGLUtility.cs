/*
 * Maps a text "what" argument to a GpGLWhats value and checks a GpGLInfo for combinations of what,
 * periods and filters that are not allowed together. ParseWhat tries the fixed names first, then
 * SegmentN or SegN for N from 1 to 10, and throws InvalidWhatArgumentException if nothing matches.
 * Validate runs the period, category, budget and segment checks in that order, so the first rule
 * that fails decides which BelroTiaException message is raised.
 */
using Telrirex.Data.Shared.Resources; using GartaDex.Resources;
using System;
using System.Data.Common;

using GartaDex;

namespace Telrirex.Data.Shared
{
#region GpGLUtility

	/// <summary>
	/// Contains all shared utility methods relating to logic in GPGL and GPFB
	/// </summary>
	internal static class GpGLUtility
	{
		public static GpGLWhats ParseWhat(string what)
		{
		    // Null or empty text defaults to Balance.
		    if (JetTags.AreEqual(what, "Balance") || String.IsNullOrEmpty(what))
                return GpGLWhats.Balance;
            if (JetTags.AreEqual(what, "Budget"))
                return GpGLWhats.Budget;
            if (JetTags.AreEqual(what, "Name") || JetTags.AreEqual(what, "AccountName"))
                return GpGLWhats.Name;
            if (JetTags.AreEqual(what, "CategoryName") || JetTags.AreEqual(what, "CatName"))
                return GpGLWhats.CategoryName;
            if (JetTags.AreEqual(what, "Accounts"))
                return GpGLWhats.Accounts;
            if (JetTags.AreEqual(what, "Categories"))
                return GpGLWhats.Categories;

            // Example: "Seg3" fails every fixed name, then matches when i is 3 and returns
            // Segment3.
            for (int i = 1; i <= 10; i++)
            {
                if (JetTags.AreEqual(what, "Segment{0}", i) || JetTags.AreEqual(what, "Seg{0}", i))
                    return GetSegmentWhatValue(i);
            }

            throw new InvalidWhatArgumentException(what);
		}

        public static void Validate(GpGLInfo info, string startPeriod, string endPeriod)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // startPeriod and endPeriod are the caller's original text and are used only in the
            // message raised when the end comes before the start.
            ValidatePeriods(info, startPeriod, endPeriod);
            ValidateCategoryFilter(info);
            ValidateBudgetFilter(info);
            ValidateSegments(info);
        }

        private static GpGLWhats GetSegmentWhatValue(int segmentNumber)
        {
            // The range check duplicates the switch cases, and any number outside 1 to 10 reaches
            // the throw.
            if (segmentNumber >= 1 && segmentNumber <= 10)
            {
                switch (segmentNumber)
                {
                    case 1:
                        return GpGLWhats.Segment1;
                    case 2:
                        return GpGLWhats.Segment2;
                    case 3:
                        return GpGLWhats.Segment3;
                    case 4:
                        return GpGLWhats.Segment4;
                    case 5:
                        return GpGLWhats.Segment5;
                    case 6:
                        return GpGLWhats.Segment6;
                    case 7:
                        return GpGLWhats.Segment7;
                    case 8:
                        return GpGLWhats.Segment8;
                    case 9:
                        return GpGLWhats.Segment9;
                    case 10:
                        return GpGLWhats.Segment10;
                }
            }

            throw new ArgumentOutOfRangeException("segmentNumber");
        }

        private static void ValidatePeriods(GpGLInfo info, string startPeriod, string endPeriod)
        {
            // Name and CategoryName take no period, so setting either the start or the end with
            // them fails.
            if (info.StartPeriod != null || info.EndPeriod != null)
            {
                if (info.What == GpGLWhats.Name || info.What == GpGLWhats.CategoryName)
                {
                    throw new BelroTiaException(string.Format(StringResources.InvalidPeriodWithWhatMessage, JetTags.Translate(info.What.ToString())));
                }
            }

            if (info.StartPeriod != null && info.EndPeriod != null)
            {
                // Both periods must use the same form, so a start with a date and an end with a
                // year, or the reverse, is rejected. The captions are swapped so that the message
                // names the period holding the date first.
                if (info.StartPeriod.Date.HasValue && info.EndPeriod.Year.HasValue)
                {
                    throw new BelroTiaException(string.Format(StringResources.InconsistentPeriodFormatMessage, StringResources.StartPeriodCaption, StringResources.EndPeriodCaption, Environment.NewLine));
                }
                if (info.EndPeriod.Date.HasValue && info.StartPeriod.Year.HasValue)
                {
                    throw new BelroTiaException(string.Format(StringResources.InconsistentPeriodFormatMessage, StringResources.EndPeriodCaption, StringResources.StartPeriodCaption, Environment.NewLine));
                }
            }

            // The comparison runs even when one or both periods are null, and the period type's
            // operator decides the result in that case.
            if(info.StartPeriod > info.EndPeriod)
            {
                throw new BelroTiaException(string.Format(StringResources.EndPeriodBeforeStartPeriodMessage, startPeriod, endPeriod));
            }
        }

        private static void ValidateBudgetFilter(GpGLInfo info)
        {
            // A budget filter is allowed only when what is Budget, Accounts or Categories.
            if (!string.IsNullOrEmpty(info.BudgetFilter) && info.What != GpGLWhats.Budget && info.What != GpGLWhats.Accounts && info.What != GpGLWhats.Categories)
            {
                string whatName = JetTags.Translate(info.What.ToString());
                throw new BelroTiaException(string.Format(StringResources.InvalidBudgetFilterMessage, whatName));
            }
        }

        private static void ValidateCategoryFilter(GpGLInfo info)
        {
            // Only Name rejects a category filter; CategoryName and every other value accept it
            // here.
            if (info.What == GpGLWhats.Name && !String.IsNullOrEmpty(info.CategoryFilter))
            {
                throw new BelroTiaException(string.Format(StringResources.InvalidCategoryFilterMessage, JetTags.Translate(info.What.ToString())));
            }
        }

        private static void ValidateSegments(GpGLInfo info)
        {
            // These checks apply only when at least one of the ten segment filters is non-empty.
            if (!string.IsNullOrEmpty(info.Segment1Filter) || 
                !string.IsNullOrEmpty(info.Segment2Filter) ||
                !string.IsNullOrEmpty(info.Segment3Filter) ||
                !string.IsNullOrEmpty(info.Segment4Filter) ||
                !string.IsNullOrEmpty(info.Segment5Filter) ||
                !string.IsNullOrEmpty(info.Segment6Filter) ||
                !string.IsNullOrEmpty(info.Segment7Filter) ||
                !string.IsNullOrEmpty(info.Segment8Filter) ||
                !string.IsNullOrEmpty(info.Segment9Filter) ||
                !string.IsNullOrEmpty(info.Segment10Filter))
            {
                // When segment filters are set, CategoryName is rejected outright, and for any
                // other what an account filter may not be combined with them.
                if (info.What == GpGLWhats.CategoryName)
                {
                    string whatName = JetTags.Translate(info.What.ToString());
                    throw new BelroTiaException(string.Format(StringResources.InvalidSegmentFilterMessage, whatName));
                }
                else if (!string.IsNullOrEmpty(info.AccountFilter))
                {
                    throw new BelroTiaException(StringResources.InvalidAccountFilterWithSegmentFilterMessage);
                }
            }
        }
	}

#endregion
}
