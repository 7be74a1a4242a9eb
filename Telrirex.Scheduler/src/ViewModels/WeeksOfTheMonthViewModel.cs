/*
 * Pairs a WeeksOfTheMonth value with its caption, which is computed once when the object is
 * constructed.
 */
using Telrirex.Scheduler.Interop.V1;
using GartaDex.Resources;

namespace Telrirex.Scheduler.ViewModels
{
	public class WeeksOfTheMonthViewModel
	{
		public string DisplayString { get; private set; }

		internal WeeksOfTheMonth Week { get; private set; }

		public WeeksOfTheMonthViewModel(WeeksOfTheMonth week)
		{
			Week = week;
			DisplayString = GetDisplayString();
		}

		/// <summary>
		/// The first through fourth weeks and the last week each have a caption, and any other
		/// value gives an empty string.
		/// </summary>
		private string GetDisplayString()
		{
			switch ( Week )
			{
				case WeeksOfTheMonth.FirstWeek:
					return StringResources.FirstCaption;
				case WeeksOfTheMonth.SecondWeek:
					return StringResources.SecondCaption;
				case WeeksOfTheMonth.ThirdWeek:
					return StringResources.ThirdCaption;
				case WeeksOfTheMonth.FourthWeek:
					return StringResources.FourthCaption;
				case WeeksOfTheMonth.LastWeek:
					return StringResources.LastCaption;
				default: return string.Empty;
			}
		}
	}
}
