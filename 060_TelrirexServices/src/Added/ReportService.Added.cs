using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelviDor.Database.Entities;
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
            foreach (SortMember sortMember in request.SortMembers ?? new List<SortMember>())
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
        /// For each report: whether the caller may open it and read its data source. A report that
        /// does not exist counts as one without permission.
        /// </summary>
        public IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<Guid> reportIds)
        {
            using (new TraceActivity("ReadUserReportAccessStatuses", ClassName, "ReadUserReportAccessStatuses"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    var statuses = new Dictionary<Guid, UserReportAccessStatus>();
                    foreach (Guid reportId in reportIds ?? Enumerable.Empty<Guid>())
                    {
                        ReportEntity report = jetEntities.Reports.Find(reportId);
                        statuses[reportId] = report == null || !authorizationManager.UserHasAccess(report)
                            ? UserReportAccessStatus.NoReportPermissions
                            : report.DataSource != null && !authorizationManager.UserHasAccess(report.DataSource)
                                ? UserReportAccessStatus.NoDataSourcePermissions
                                : UserReportAccessStatus.HasAccess;
                    }

                    return statuses;
                }
            }
        }

        /// <summary>
        /// The service tier has no Microsoft 365 mail registration (its mail goes through SMTP), so
        /// a sign-in code for mail cannot be exchanged.
        /// </summary>
        public bool ProcessAuthorizationCodeForEmail(string authCode)
        {
            throw new System.ServiceModel.FaultException<Office365AuthCodeToAccessTokenFault>(new Office365AuthCodeToAccessTokenFault());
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
