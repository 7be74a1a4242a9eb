/*
 * Checks the shared scheduling, versioning and message-header code. Schedule objects are turned
 * into Quartz triggers, each trigger is stepped with TriggerUtils.ComputeFireTimes, and the
 * resulting UTC fire times are compared with times worked out by hand. Other tests read an hourly
 * schedule back from its JSON and compare two report versions whose publish times differ by less
 * than a millisecond. The rest pass SOAP 1.1 messages through paired client and dispatch
 * inspectors, where the inspector calls fill the Current context objects and the assertions then
 * read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Quartz;
using Quartz.Spi;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.CustomContexts;
using Telrirex.Services.Shared.MessageInspectors;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using Xunit;

namespace Backend.Tests.ServicesSharedPart
{
    public class ServicesSharedTests
    {
        /// <summary>
        /// A null calendar excludes no dates, so this returns the first count fire times from the
        /// trigger's start. The cast is what ComputeFireTimes takes, so any trigger from
        /// GetTriggers that isn't an IOperableTrigger throws InvalidCastException here.
        /// </summary>
        private static DateTimeOffset[] FireTimes(ITrigger trigger, int count) =>
            TriggerUtils.ComputeFireTimes((IOperableTrigger)trigger, null, count).ToArray();

        [Fact]
        public void Hourly_schedule_fires_every_interval_hours_and_caps_the_interval_at_a_day()
        {
            var start = new DateTime(2024, 3, 4, 8, 0, 0, DateTimeKind.Utc);

            // With an interval of 2 from an 08:00 start, the hours are 8, 10 and 12. Single also
            // requires that an hourly schedule yields exactly one trigger.
            var everyTwoHours = new HourlySchedule(start, 2).GetTriggers("task", TimeZoneInfo.Utc).Single();
            Assert.Equal(new[] { 8, 10, 12 }, FireTimes(everyTwoHours, 3).Select(t => t.UtcDateTime.Hour));

            // An interval of 30 hours is expected to be capped, so the second fire comes 24 hours
            // after the start instead of 30.
            var tooLong = new HourlySchedule(start, 30).GetTriggers("task", TimeZoneInfo.Utc).Single();
            Assert.Equal(start.AddDays(1), FireTimes(tooLong, 2)[1].UtcDateTime);
        }

        [Fact]
        public void Weekly_schedule_starts_each_chosen_day_at_its_next_date_and_repeats_weekly()
        {
            // Tuesday 09:00 UTC; Monday and Wednesday chosen.
            var start = new DateTime(2024, 3, 5, 9, 0, 0, DateTimeKind.Utc);
            // From a Tuesday start, Wednesday's next date is one day later and Monday's is six
            // days later. Each chosen day is expected to get its own trigger.
            var schedule = new WeeklySchedule(start, 1, new Collection<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Wednesday });

            // The triggers come back in no asserted order, so they are sorted by first fire time
            // to put Wednesday before Monday.
            var firstRuns = schedule.GetTriggers("task", TimeZoneInfo.Utc).Select(t => FireTimes(t, 2)).OrderBy(f => f[0]).ToList();

            // DateTime equality ignores Kind, so these unspecified-kind expected values compare
            // directly with the UTC values.
            Assert.Equal(new DateTime(2024, 3, 6, 9, 0, 0), firstRuns[0][0].UtcDateTime);
            Assert.Equal(new DateTime(2024, 3, 11, 9, 0, 0), firstRuns[1][0].UtcDateTime);
            // Monday's second fire is one week after its first, which matches the interval of 1.
            Assert.Equal(TimeSpan.FromDays(7), firstRuns[1][1] - firstRuns[1][0]);
        }

        [Fact]
        public void Minutely_window_across_midnight_is_split_and_the_morning_part_keeps_the_step()
        {
            var start = new DateTime(2024, 3, 4, 0, 0, 0, DateTimeKind.Utc);
            // The step is 25 minutes and the window runs from 22:10 to 02:00. Because the end is
            // earlier in the day than the start, the window crosses midnight and is expected to be
            // split into two triggers.
            var schedule = new MinutelySchedule(start, 25, true,
                new DateTime(2024, 3, 4, 22, 10, 0, DateTimeKind.Utc), new DateTime(2024, 3, 4, 2, 0, 0, DateTimeKind.Utc));

            // Sorting by key name must put the evening trigger first and the after-midnight
            // trigger second, and the indexes below rely on that order.
            var triggers = schedule.GetTriggers("task", TimeZoneInfo.Utc).OrderBy(t => t.Key.Name).ToList();

            Assert.Equal(2, triggers.Count);
            Assert.Equal(new DateTime(2024, 3, 4, 22, 10, 0), FireTimes(triggers[0], 1)[0].UtcDateTime);
            // 22:10 + 25 min steps reach 00:15 after midnight, then 00:40.
            Assert.Equal(new[] { new TimeSpan(0, 15, 0), new TimeSpan(0, 40, 0) }, FireTimes(triggers[1], 2).Select(t => t.UtcDateTime.TimeOfDay));
        }

        [Fact]
        public void Minutely_window_across_midnight_whose_step_reaches_midnight_fires_at_midnight()
        {
            var start = new DateTime(2024, 3, 4, 0, 0, 0, DateTimeKind.Utc);
            var schedule = new MinutelySchedule(start, 30, true,
                new DateTime(2024, 3, 4, 22, 0, 0, DateTimeKind.Utc), new DateTime(2024, 3, 4, 2, 0, 0, DateTimeKind.Utc));

            // Steps of 30 minutes from 22:00 land exactly on 00:00, so the morning trigger, which
            // sorts last by key name, fires at midnight and then at 00:30.
            var morning = schedule.GetTriggers("task", TimeZoneInfo.Utc).OrderBy(t => t.Key.Name).Last();

            Assert.Equal(new[] { TimeSpan.Zero, new TimeSpan(0, 30, 0) }, FireTimes(morning, 2).Select(t => t.UtcDateTime.TimeOfDay));
        }

        [Fact]
        public void Weekly_start_past_a_daylight_saving_change_keeps_the_chosen_hour_of_the_schedule_zone()
        {
            // This is an IANA id, so the lookup works only where the runtime can resolve IANA ids.
            // Elsewhere it throws TimeZoneNotFoundException.
            var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            // Saturday 2025-03-29 09:00 in Berlin (UTC+1); Monday the 31st is already UTC+2.
            var schedule = new WeeklySchedule(new DateTime(2025, 3, 29, 8, 0, 0, DateTimeKind.Utc), 1, new Collection<DayOfWeek> { DayOfWeek.Monday });

            // A weekly schedule with one chosen day yields a single trigger. Its start is checked
            // rather than its fire times because the start carries the zone conversion.
            var trigger = schedule.GetTriggers("task", berlin).Single();

            // 09:00 in Berlin on that Monday is 07:00 UTC.
            Assert.Equal(new DateTime(2025, 3, 31, 7, 0, 0), trigger.StartTimeUtc.UtcDateTime);
        }

        [Fact]
        public void Monthly_specific_day_in_a_later_month_first_runs_in_that_month()
        {
            // The start is built from the current clock, so it always lies two months ahead on the
            // 1st at midnight UTC. A fixed date would eventually fall into the past.
            var now = DateTime.UtcNow;
            var start = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(2);
            // With SpecificDay and RecurrenceDay 1 at an interval of 1, the first fire must be the
            // start itself, not the 1st of an earlier month, and the next fire one month later.
            var schedule = new MonthlySchedule(start, 1) { MonthlyScheduleType = MonthlyScheduleType.SpecificDay, RecurrenceDay = 1 };

            var fires = FireTimes(schedule.GetTriggers("task", TimeZoneInfo.Utc).Single(), 2);

            Assert.Equal(new[] { start, start.AddMonths(1) }, fires.Select(t => t.UtcDateTime));
        }

        /// <summary>
        /// Going by the expected fire months, the month values 1 and 2 select February and March,
        /// so months count from 0 for January here.
        /// </summary>
        [Fact]
        public void Monthly_recurrence_on_the_first_day_fires_on_the_1st_of_the_chosen_months()
        {
            // February and March; the 1st of both in 2026 is a Sunday.
            var schedule = new MonthlyRecurrence(new DateTime(2025, 12, 15, 8, 0, 0, DateTimeKind.Utc), 0, new Collection<int?> { 1, 2 },
                new Collection<ScheduledTaskDayOfWeekType> { ScheduledTaskDayOfWeekType.Day }, (int)ScheduledTaskDayOfWeekFrequencyType.First, 1);

            // From a December start, the first three fires fall in the next February and March and
            // then in the following February, each at the start's 08:00.
            var fires = FireTimes(schedule.GetTriggers("task", TimeZoneInfo.Utc).Single(), 3);

            Assert.Equal(new[] { new DateTime(2026, 2, 1, 8, 0, 0), new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(2027, 2, 1, 8, 0, 0) }, fires.Select(t => t.UtcDateTime));
        }

        [Fact]
        public void Stored_hourly_recurrence_is_read_back_as_an_hourly_schedule()
        {
            var start = new DateTime(2024, 3, 4, 8, 0, 0, DateTimeKind.Utc);
            var json = new HourlySchedule(start, 3).ToJson();

            // The JSON carries the schedule's fields, and the recurrence type passed with it is
            // expected to make Recurrence an HourlySchedule.
            var task = new ScheduledTask(json, (int)RecurrenceType.Hourly);

            var schedule = Assert.IsType<HourlySchedule>(task.Recurrence);
            Assert.Equal(3, schedule.RecurrenceInterval);
            // An interval of 3 hours times 60 gives 180 minutes.
            Assert.Equal(180, schedule.RecurrenceIntervalInMinutes);
            Assert.Equal(start, schedule.StartTime);
        }

        [Fact]
        public void Report_versions_published_within_the_same_millisecond_are_one_entry_in_a_hash_set()
        {
            var reportId = Guid.NewGuid();
            // The time is 250 ms past the hour. Adding 4000 ticks (0.4 ms) stays inside the same
            // millisecond, so both Equals and GetHashCode must ignore sub-millisecond ticks for
            // the set to hold one entry.
            var published = new DateTime(2024, 3, 4, 8, 0, 0, 250, DateTimeKind.Utc);
            var first = new ReportVersion(7, 2, reportId, "ann", published, ReportVersionStatus.Ready, null, "xlsx");
            var second = new ReportVersion(7, 2, reportId, "ann", published.AddTicks(4000), ReportVersionStatus.Ready, null, "xlsx");

            Assert.Equal(first, second);
            Assert.Single(new HashSet<ReportVersion> { first, second });
        }

        [Fact]
        public void Client_reads_the_service_version_the_dispatch_inspector_adds_and_null_when_absent()
        {
            var reply = Message.CreateMessage(MessageVersion.Soap11, "urn:reply");
            // The dispatch inspector adds the service version to the reply. The client inspector
            // then reads it into the client context, where it must equal the version of the
            // assembly holding GpClientDataSourceContext.
            new AdoDataServiceDispatchMessageInspector().BeforeSendReply(ref reply, null);
            new GpDataServiceClientMessageInspector().AfterReceiveReply(ref reply, null);
            Assert.Equal(typeof(GpClientDataSourceContext).Assembly.GetName().Version, GpClientDataSourceContext.Current.ServiceVersion);

            // This reply never passed the dispatch inspector, so it has no version header. Reading
            // it must reset ServiceVersion to null, not keep the version set just above.
            var oldService = Message.CreateMessage(MessageVersion.Soap11, "urn:reply");
            new GpDataServiceClientMessageInspector().AfterReceiveReply(ref oldService, null);
            Assert.Null(GpClientDataSourceContext.Current.ServiceVersion);
        }

        [Fact]
        public void Request_headers_written_by_the_client_are_found_where_the_service_reads_them()
        {
            // BeforeSendRequest copies these values from the current context into headers, so they
            // have to be set before that call.
            WarehouseClientDataSourceContext.Current.DataSourceName = "Sales DW";
            WarehouseClientDataSourceContext.Current.FriendlyNames = true;
            var request = Message.CreateMessage(MessageVersion.Soap11, "urn:request");

            new WarehouseDataServiceClientMessageInspector().BeforeSendRequest(ref request, null);

            // Both headers are looked up by name in the SchemaNamespaces.GeneralHeaders namespace.
            Assert.Equal("Sales DW", request.Headers.GetHeader<string>("DataSourceName", SchemaNamespaces.GeneralHeaders));
            Assert.True(request.Headers.GetHeader<bool>("FriendlyNames", SchemaNamespaces.GeneralHeaders));
        }
    }
}
