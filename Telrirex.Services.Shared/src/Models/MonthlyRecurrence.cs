/*
 * Turns a monthly schedule into Quartz triggers. For MonthlyScheduleTypeId 0 it builds one yearly
 * calendar-interval trigger per selected month and date pair, each starting at that date's next
 * occurrence. For type 1 it builds a single cron trigger assembled from the frequency, selected
 * days and months. The first constructor sets up the date form, the second the day-of-week form,
 * and the selected collections are serialized as private fields under fixed member names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Reflection;
using Quartz.Impl.Triggers;
using Quartz;
using GartaDex;
namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = "https://servicetier.example/ServiceTier/Schemas/2015/3", Name = "MonthlyRecurrence")]
	public class MonthlyRecurrence : MonthlySchedule
	{
		[DataMember(Name = "monthOfYearIdValues")]
		private Collection<int?> myMonthsOfYearIds;

		[DataMember(Name = "selectedDateValues")]
		private Collection<int> mySelectedDateValues;

		[DataMember(Name = "selectedDayOfWeekValues")]
		private Collection<ScheduledTaskDayOfWeekType> mySelectedDayOfWeekValues;

		[DataMember]
		public int MonthlyScheduleTypeId { get; set; }

		public Collection<int?> SelectedMonthIds
		{
			// Lazily creates the collection, since deserialization or a constructor given null can
			// leave the field null.
			get { return myMonthsOfYearIds ?? (myMonthsOfYearIds = new Collection<int?>()); }
		}

		public Collection<int> SelectedDateValues
		{
			get { return mySelectedDateValues ?? (mySelectedDateValues = new Collection<int>()); }
		}

		public Collection<ScheduledTaskDayOfWeekType> SelectedDayValues
		{
			get { return mySelectedDayOfWeekValues ?? (mySelectedDayOfWeekValues = new Collection<ScheduledTaskDayOfWeekType>()); }
		}

		public MonthlyRecurrence(DateTime? startTime, int recurrenceInterval, Collection<int> selectedDates,
		                         Collection<int?> monthsOfYearIds, int monthlyRecurrenceTypeId)
			: base(startTime, recurrenceInterval)
		{
			// Stores the caller's collections by reference, so later changes to them show up here.
			mySelectedDateValues = selectedDates;
			myMonthsOfYearIds = monthsOfYearIds;
			MonthlyScheduleTypeId = monthlyRecurrenceTypeId;
			// The date-based path of GetTriggers does not read FrequencyType.
			FrequencyType = ScheduledTaskDayOfWeekFrequencyType.First;
		}

		public MonthlyRecurrence(DateTime? startTime, int recurrenceInterval,
		                         Collection<int?> monthsOfYearIds, Collection<ScheduledTaskDayOfWeekType> daysOfWeek, int frequencyType, int monthlyRecurrenceTypeId)
			: base(startTime, recurrenceInterval)
		{
			mySelectedDayOfWeekValues = daysOfWeek;
			myMonthsOfYearIds = monthsOfYearIds;
			// Cast directly, so a value outside the enum matches neither branch in
			// GetScheduleLiteralDay and leaves the default cron fields.
			FrequencyType = (ScheduledTaskDayOfWeekFrequencyType) frequencyType;
			MonthlyScheduleTypeId = monthlyRecurrenceTypeId;
		}

		#region Trigger Helpers
		public override ISet<ITrigger> GetTriggers(string identitySeed, TimeZoneInfo timeZone)
		{
			var triggers = new HashSet<ITrigger>();
			List<DateTime> dates = new List<DateTime>();
			
			if (StartTime == null)
			{
				// A missing start time is written back to StartTime, so later calls reuse that
				// instant.
				StartTime = DateTime.UtcNow;
			}
			// Captured once so every candidate date is compared with the same instant.
			var now = DateTime.UtcNow;
			StartTime = StartTime.Value;
			var startTime = StartTime.Value;
				
			switch (MonthlyScheduleTypeId)
			{
				// ex. 15th of month
				case 0:
					var metaDatesMonthIndex = SelectedDateValues;
					var metaMonthsIndex = SelectedMonthIds;
					int? fixedDate = null;

					var datesByMonthIndex = new Dictionary<int, List<int>>(); // key = month index, value = day index

					foreach (var monthIndex in metaMonthsIndex)
					{
						// Month ids are zero-based, so 0 becomes key 1 (January). Every selected
						// date is paired with every selected month, and a repeated month id just
						// rebuilds the same list.
						var monthKey = monthIndex.Value + 1;
						datesByMonthIndex[monthKey] = new List<int>();

						foreach (var date in metaDatesMonthIndex)
						{
							datesByMonthIndex[monthKey].Add(date);
						}
					}

					foreach (var datesByMonthIndexItem in datesByMonthIndex)
					{
						foreach (var date in datesByMonthIndexItem.Value)
						{
							var fixedYear = now.Year;
							fixedDate = null;

							// If the start time falls on a different calendar day in the target
							// zone, every date shifts by one. For example, 02:00 UTC in a
							// UTC−05:00 zone is 21:00 on the previous local day, so date 15
							// becomes 16; a zone ahead of UTC that crosses midnight gives 14.
							var timeZoneStartTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, timeZone);
							if (timeZoneStartTime.Date != startTime.Date)
							{
								fixedDate = timeZoneStartTime.Date < startTime.Date ? date + 1 : date - 1;
							}

							// Moves to next year when this month, day and UTC start time have
							// already passed this year, confirmed against the built date. With now
							// in July, month 3 lands next year.
							if (datesByMonthIndexItem.Key < now.Month || (datesByMonthIndexItem.Key == now.Month && (date < now.Day || (date == now.Day && (startTime.Hour < now.Hour || (startTime.Hour == now.Hour && startTime.Minute < now.Minute))))))
							{
								if (SafeDateimeUTC(fixedYear, datesByMonthIndexItem.Key, fixedDate ?? date, startTime.Hour, startTime.Minute,startTime.Second)
									.Ticks < now.Ticks)
								{
									fixedYear++;
								}
							}

							try
							{
								// The day is clamped into the month, so only an invalid month or
								// time throws ArgumentOutOfRangeException, and that date is
								// dropped without logging. Other failures are logged and also
								// skipped.
								var datatime = SafeDateimeUTC(fixedYear, datesByMonthIndexItem.Key, fixedDate ?? date,
									startTime.Hour,
									startTime.Minute, startTime.Second);

								dates.Add(datatime);
							}
							catch (ArgumentOutOfRangeException)
							{
							}
							catch (Exception ex)
							{
								TelrirexLogger.Instance.Log(ex);
							}
						}
					}
					break;

				//Frequency monthly
				case 1:
					//Define cronExpression that handles time and year
					CronExpression cronExpression = GetScheduleLiteralDay(timeZone);

					// Invoking the cron expression once an we are done
					var trigger = new CronTriggerImpl
					{
						CronExpression = cronExpression,
						Name = identitySeed + "-" + "1",
						Description = cronExpression.ToString()
					};
					// Starts at the stored UTC start time and skips misfires rather than firing
					// late. The trigger is returned at once, so the date list below is not used
					// for this type.
					trigger.StartTimeUtc = StartTime.Value;
					trigger.MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing;
					triggers.Add(trigger);

					return triggers;
			}

			// Reached by type 0 and by any unrecognised type; an unrecognised type has no dates
			// and yields an empty set.
			var schedule = GetSchedule(timeZone);

			// Sorting ascending makes the identity suffixes 0, 1, 2… follow chronological order.
			dates.Sort((a, b) => a.CompareTo(b));
			var i = 0;

			foreach (var date in dates)
			{
				// Each trigger first fires at its date and then repeats yearly from there.
				var internalTrigger = TriggerBuilder.Create()
					.WithIdentity(string.Format("{0}-{1}", identitySeed, i))
					.WithDescription(date.ToString())
					.WithSchedule(schedule)
					.StartAt(date)
					.Build();

				triggers.Add(internalTrigger);
				i++;
			}

			return triggers;
		}

		
		#endregion
		private Quartz.IScheduleBuilder GetSchedule(TimeZoneInfo timeZone)
		{
			// Repeats every year in the target zone, keeps the same wall-clock hour across
			// daylight-saving changes, and does not make up missed firings.
			return Quartz.CalendarIntervalScheduleBuilder.Create()
				.PreserveHourOfDayAcrossDaylightSavings(true)
				.InTimeZone(timeZone)
				.WithIntervalInYears(1)
				.WithMisfireHandlingInstructionDoNothing();
		}

		//support up to multi-week, set textual value translation
		protected override CronExpression GetScheduleLiteralDay(TimeZoneInfo timeZone)
		{
			// The offset is taken for the current instant, not the start date. A start of 14:30
			// UTC with the zone at +02:00 now gives hours "16" and minutes "30".
			var offsetTime = timeZone.GetUtcOffset(DateTime.UtcNow);
			var clientStartTime = StartTime.Value.Add(offsetTime);
			string seconds = clientStartTime.Second.ToString();
			string minutes = clientStartTime.Minute.ToString();
			string hours = clientStartTime.Hour.ToString();
			string dayOfMonth = "?";
			// Default month field: every RecurrenceInterval months from January, kept when the
			// frequency is neither First–Fourth nor Last.
			string month = "1/" + Convert.ToString(RecurrenceInterval);
			string dayOfWeek = "?";
			
			var scheduleFrequencytype = FrequencyType;

			var selectedTaskDayOfWeekTypes = SelectedDayValues;
			var selectedMonthIds = SelectedMonthIds;
			var taskMonthlyOccurenceByMonthObj = new Dictionary<int, Dictionary<int, int>>();
			//Logic to convert the values stored in the to Cron expression format - http://www.quartz-scheduler.org/api/2.1.5/org/quartz/CronExpression.html

			#region Monthly up to 4th / Only on LW,1L,2L,3L,4L,5L,6L,7L,LW or 8W.
			if (scheduleFrequencytype == ScheduledTaskDayOfWeekFrequencyType.First
				|| scheduleFrequencytype == ScheduledTaskDayOfWeekFrequencyType.Second
				|| scheduleFrequencytype == ScheduledTaskDayOfWeekFrequencyType.Third
				|| scheduleFrequencytype == ScheduledTaskDayOfWeekFrequencyType.Fourth)
			{
				var months = "";
				foreach (var monthId in selectedMonthIds)
				{
					var monthIndex = monthId.Value + 1;
					months += Convert.ToString(monthIndex) + ",";
				}

				months = months.TrimStart(',');
				months = months.TrimEnd(',');
				// For example months 0 and 6 give "1,7"; a single month 2 with interval 1 gives "3/1".
				month = months.Contains(",") ? months : months + "/" + RecurrenceInterval;

				// if we select a literal date
				foreach (var taskMonthlyOccurences in selectedTaskDayOfWeekTypes)
				{
					// Each selected day overwrites the field it sets, so with several selections
					// the last one in the collection wins.
					switch ((int) taskMonthlyOccurences)
					{
						// Sun Mon Thu Wed Thu Fri Sat
						case 0:
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
							// Gives "weekday#n": Monday (1) with Second becomes "2#2", the second
							// Monday of the month.
							var index = ConvertToCronFormat((int) taskMonthlyOccurences);
							dayOfWeek = index;
							break;

						// Every day
						case 7:
							// Gives for example "1", the 1st day of the month.
							dayOfMonth = ConvertFrequencyTypeToString(scheduleFrequencytype);
							break;
						// Weekday
						case 8:
							// The frequency's numeric enum value followed by W, the weekday
							// nearest that day of the month.
							dayOfMonth = Convert.ToString((int)scheduleFrequencytype) + "W";
							break;
					}
				}
			}
			#endregion
			#region Monthly is Set to Last / Only on L (all days and L is not combiinable)
			else if (scheduleFrequencytype == ScheduledTaskDayOfWeekFrequencyType.Last)
			{
				var lmonths = "";
				foreach (var monthId in selectedMonthIds)
				{
					var monthIndex = monthId.Value + 1;
					lmonths += Convert.ToString(monthIndex) + ",";
				}

				lmonths = lmonths.TrimStart(',');
				lmonths = lmonths.TrimEnd(',');
				month = lmonths.Contains(",") ? lmonths : lmonths + "/" + RecurrenceInterval;

				// if we select a literal date
				foreach (var taskMonthlyOccurences in selectedTaskDayOfWeekTypes)
				{
					switch ((int) taskMonthlyOccurences)
					{
						// Sun Mon Thu Wed Thu Fri Sat
						case 0:
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
							// Day d becomes "(d+1)L", the last such weekday of the month: Friday
							// (5) gives "6L".
							dayOfWeek = Convert.ToString((int) taskMonthlyOccurences + 1) + "L";
							break;
						//Every day
						case 7:
							// L alone is the last day of the month; LW below is the last weekday.
							dayOfMonth = "L";
							break;
						case 8:
							dayOfMonth = "LW";
							break;
					}
				}
			}
			#endregion

			// The year field "*" sets no year limit.
			return BuildCronExpression(seconds, minutes, hours, dayOfMonth, month, dayOfWeek, "*",timeZone);
		}
		#region Literal Day Helpers

		/// <summary>
		/// First to Fourth map to "1" through "4"; Last and any other value map to "L".
		/// </summary>
		private string ConvertFrequencyTypeToString(ScheduledTaskDayOfWeekFrequencyType frequencyType)
		{
			switch (frequencyType)
			{
				case ScheduledTaskDayOfWeekFrequencyType.First:
					return "1";
				case ScheduledTaskDayOfWeekFrequencyType.Second:
					return "2";
				case ScheduledTaskDayOfWeekFrequencyType.Third:
					return "3";
				case ScheduledTaskDayOfWeekFrequencyType.Fourth:
					return "4";
				case ScheduledTaskDayOfWeekFrequencyType.Last:
					return "L";
				default:
					return "L";
			}
		}

		/// <summary>
		/// Only the 0–6 branch is reached from GetScheduleLiteralDay. It pairs the Quartz day
		/// number with the occurrence, so Sunday (0) with Third gives "1#3".
		/// </summary>
		private string ConvertToCronFormat(int dayId)
		{
			switch (dayId)
			{
				// Sun Mon Thu Wed Thu Fri Sat
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
					// so just add 1 since cron supports SUN as 1
					return Convert.ToString(dayId + 1) + "#" + ConvertFrequencyTypeToString(FrequencyType);
				case 7: //All days
					return ConvertFrequencyTypeToString(FrequencyType);
				case 8: //Weekday
					return Convert.ToString(FrequencyType) + "W";
				default:
					return null;
			}
		}
		#endregion

		/// <summary>
		/// Clamps the day into the month: day 31 in April becomes 30, and day 0 becomes 1. A month
		/// outside 1–12 still throws ArgumentOutOfRangeException from DaysInMonth.
		/// </summary>
		private static DateTime SafeDateimeUTC(int year, int month, int day, int hour, int minute, int second)
		{
			var daysInMonth = DateTime.DaysInMonth(year, month);
			var useDay = day < 1 ? 1 : day > daysInMonth ? daysInMonth : day;
			return new DateTime(year, month, useDay, hour, minute, second, DateTimeKind.Utc);
		}
	}
}
