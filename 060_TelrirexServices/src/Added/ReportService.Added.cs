using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Web;

namespace Telrirex.Services
{
    /// <summary>
    /// Paged schedule lists, report access statuses and Microsoft 365 mail of the report service.
    /// </summary>
    internal partial class ReportService
    {
        /// <summary>
        /// The schedules sorted by the request's sort members (property names), then skipped and
        /// taken as it asks; without a request all of them.
        /// </summary>
        public IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false, DataRequest request = null)
        {
            IEnumerable<ScheduledTask> scheduledTasks = ReadScheduledTasks(isAdmin);
            if (request == null)
            {
                return scheduledTasks;
            }

            IOrderedEnumerable<ScheduledTask> sorted = null;
            foreach (Telrirex.Services.Shared.Web.SortMember sortMember in request.SortMembers ?? new List<Telrirex.Services.Shared.Web.SortMember>())
            {
                PropertyInfo property = typeof(ScheduledTask).GetProperty(sortMember.Member, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    continue;
                }

                Func<ScheduledTask, object> key = t => property.GetValue(t);
                bool descending = sortMember.SortDirection == Telrirex.Services.Shared.Web.SortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? scheduledTasks.OrderByDescending(key) : scheduledTasks.OrderBy(key))
                    : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }

            return (sorted ?? scheduledTasks).Skip(request.Skip ?? 0).Take(request.Take ?? int.MaxValue).ToArray();
        }

        public int GetScheduledTasksCount(bool isAdmin = false)
        {
            return ReadScheduledTasks(isAdmin).Count();
        }

        /// <summary>
        /// The status of each report as ReadUserReportAccessStatus gives it; a report that does not
        /// exist faults the call.
        /// </summary>
        public IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<Guid> reportIds)
        {
            return (reportIds ?? Enumerable.Empty<Guid>()).Distinct().ToDictionary(id => id, ReadUserReportAccessStatus);
        }

        /// <summary>
        /// The service tier has no Microsoft 365 mail registration (its mail goes through SMTP), so
        /// a sign-in code for mail cannot be exchanged.
        /// </summary>
        public bool ProcessAuthorizationCodeForEmail(string authCode)
        {
            throw new System.ServiceModel.FaultException<Telrirex.Services.Shared.Office365AuthCodeToAccessTokenFault>(new Telrirex.Services.Shared.Office365AuthCodeToAccessTokenFault());
        }

        /// <summary>
        /// No Microsoft 365 mail account is signed in on the service tier, so nothing is sent.
        /// </summary>
        public bool SendTestMicrosoft365Email(string to, string subject, string body)
        {
            return false;
        }

        public bool SignOutOfMicrosoft365Email()
        {
            return false;
        }
    }
}
