/*
 * Client-side proxy for the report service contract. Each method checks its arguments locally,
 * then forwards the same arguments through Invoke to the matching operation on Channel; both come
 * from ServiceClientBase<IReportService>. The checks run before Invoke, so a rejected argument
 * throws without any call reaching the channel. Where checks exist, the rules are these: empty
 * Guid ids raise ArgumentOutOfRangeException, null objects and missing required strings or id
 * arrays raise ArgumentNullException, and negative long ids raise ArgumentException. Results come
 * back from Invoke unchanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using Telrirex.Services.Shared.Web;

namespace Telrirex.Services.Client.Clients
{
    internal class ReportServiceClient : ServiceClientBase<IReportService>, IReportService
    {
        #region Constructor

        /// <summary>
        /// Nothing is stored here; the header providers, binding and remote address go straight to
        /// the base class, which exposes the Channel used by every method below.
        /// </summary>
        public ReportServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(headerProviders, binding, remoteAddress) { }

        #endregion

        #region Reports

        /// <summary>
        /// Guid.Empty is rejected before the call; isAdmin defaults to false and is forwarded
        /// unchanged.
        /// </summary>
        public Report ReadReport(Guid id, bool isAdmin = false)
        {
            if (id.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(id));

            return Invoke(() => Channel.ReadReport(id, isAdmin));
        }

        /// <summary>
        /// Only reportId is checked; scheduledTaskId goes through as given, including zero or
        /// negative values.
        /// </summary>
        public Report ReadReportForScheduledTask(Guid reportId, long scheduledTaskId)
        {
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(reportId));

            return Invoke(() => Channel.ReadReportForScheduledTask(reportId, scheduledTaskId));
        }

        /// <summary>
        /// Both arguments are optional; a null filter is forwarded as null, not replaced with an
        /// empty filter.
        /// </summary>
        public IEnumerable<Report> ReadReports(bool isAdmin = false, ReadReportsFilter filter = null)
        {
            return Invoke(() => Channel.ReadReports(isAdmin, filter));
        }

        /// <summary>
        /// There is no Guid.Empty check here, unlike ReadReport, so an empty id is sent to the
        /// service as is.
        /// </summary>
        public IEnumerable<ReportVersion> ReadReportVersions(Guid id)
        {
            return Invoke(() => Channel.ReadReportVersions(id));
        }

        public int ReadReportVersionCulture(long id)
        {
            return Invoke(() => Channel.ReadReportVersionCulture(id));
        }

        public IEnumerable<ReportRunInfo> ReadReportRuns(Guid id)
        {
            return Invoke(() => Channel.ReadReportRuns(id));
        }

        public void UpdateReport(Report report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));

            Invoke(() => Channel.UpdateReport(report));
        }

        /// <summary>
        /// A null context is rejected first. When the upload source is File, the context must also
        /// carry a DataSourceId; for any other source a missing DataSourceId is allowed and
        /// forwarded. For example, a File upload with DataSourceId null throws
        /// ArgumentNullException naming DataSourceId, while the same context with another source is
        /// sent.
        /// </summary>
        public void UploadReport(ReportUploadContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (context.ReportUploadSource == ReportUploadSource.File)
            {
                if (!context.DataSourceId.HasValue)
                    throw new ArgumentNullException(nameof(context.DataSourceId));
            }

            Invoke(() => Channel.UploadReport(context));
        }

        /// <summary>
        /// The params array is forwarded without any check, so a call with no ids sends an empty
        /// array.
        /// </summary>
        public void DeleteReports(params Guid[] ids)
        {
            Invoke(() => Channel.DeleteReports(ids));
        }

        public void DeleteReportRun(long reportRunId)
        {
            Invoke(() => Channel.DeleteReportRun(reportRunId));
        }

        public void DeleteReportVersion(long reportVersionId)
        {
            Invoke(() => Channel.DeleteReportVersion(reportVersionId));
        }

        public FileData DownloadReportRunOutput(long id)
        {
            return Invoke(() => Channel.DownloadReportRunOutput(id));
        }

        public void RunReports(params Guid[] ids)
        {
            Invoke(() => Channel.RunReports(ids));
        }

        /// <summary>
        /// updateDefaultOptions and runWithLogging are forwarded unchanged; RunReportVersion below
        /// takes the same options but has no logging flag.
        /// </summary>
        public void RunReport(Guid id, IEnumerable<ReportOption> options, bool updateDefaultOptions, bool runWithLogging)
        {
            Invoke(() => Channel.RunReport(id, options, updateDefaultOptions, runWithLogging));
        }

        public void RunReportVersion(long id, IEnumerable<ReportOption> options, bool updateDefaultOptions)
        {
            Invoke(() => Channel.RunReportVersion(id, options, updateDefaultOptions));
        }

        public IEnumerable<string> ReadReportOptionValues(long reportVersionId)
        {
            return Invoke(() => Channel.ReadReportOptionValues(reportVersionId));
        }

        public FileData DownloadReportTemplate(long versionId)
        {
            return Invoke(() => Channel.DownloadReportTemplate(versionId));
        }

        public ReportOptionLookupResult ReportOptionLookup(Guid optionId, IEnumerable<ReportOption> options)
        {
            return Invoke(() => Channel.ReportOptionLookup(optionId, options));
        }

        /// <summary>
        /// The three cancel methods here forward their params arrays unchecked, unlike
        /// CancelScheduledTasks, which rejects null or empty arrays.
        /// </summary>
        public void CancelReports(params Guid[] ids)
        {
            Invoke(() => Channel.CancelReports(ids));
        }

        public void CancelReportVersions(params long[] ids)
        {
            Invoke(() => Channel.CancelReportVersions(ids));
        }

        public void CancelReportRuns(params long[] ids)
        {
            Invoke(() => Channel.CancelReportRuns(ids));
        }

        public void RestoreReportVersion(long versionId)
        {
            Invoke(() => Channel.RestoreReportVersion(versionId));
        }

        #endregion

        #region ScheduledTask

        /// <summary>
        /// Only the task reference is checked; whatever the service returns, which may differ from
        /// the argument, is handed back.
        /// </summary>
        public ScheduledTask AddScheduledTask(ScheduledTask task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            return Invoke(() => Channel.AddScheduledTask(task));
        }

        public void DeleteScheduledTasks(params long[] ids)
        {
            Invoke(() => Channel.DeleteScheduledTasks(ids));
        }

        public void RunScheduledTask(long id)
        {
            Invoke(() => Channel.RunScheduledTask(id));
        }

        /// <summary>
        /// Only negative ids are rejected, so zero passes; the ArgumentException is built with the
        /// parameter name as its message.
        /// </summary>
        public ScheduledTask ReadScheduledTask(long id)
        {
            if (id < 0)
                throw new ArgumentException(nameof(id));

            return Invoke(() => Channel.ReadScheduledTask(id));
        }

        public IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false, DataRequest request = null)
        {
            return Invoke(() => Channel.ReadScheduledTasks(isAdmin, request));
        }

        public int GetScheduledTasksCount(bool isAdmin = false)
        {
            return Invoke(() => Channel.GetScheduledTasksCount(isAdmin));
        }

        /// <summary>
        /// The id collection is forwarded without a null or empty check, and the resulting
        /// dictionary is keyed by report id.
        /// </summary>
        public IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<System.Guid> reportIds)
        {
            return Invoke(() => Channel.ReadUserReportAccessStatuses(reportIds));
        }
        public IEnumerable<ScheduledTask> ReadScheduledTasksByReport(Guid reportId)
        {
            return Invoke(() => Channel.ReadScheduledTasksByReport(reportId));
        }

        public IEnumerable<ScheduledTask> SearchScheduledTasks(string search, bool searchAllScheduledTasks = false)
        {
            return Invoke(() => Channel.SearchScheduledTasks(search, searchAllScheduledTasks));
        }

        /// <summary>
        /// Only the collection itself must be non-null; its items are forwarded without inspection.
        /// </summary>
        public void UpdateScheduledTasks(IEnumerable<ScheduledTask> scheduledTasks)
        {
            if (scheduledTasks == null)
                throw new ArgumentNullException(nameof(scheduledTasks));

            Invoke(() => Channel.UpdateScheduledTasks(scheduledTasks));
        }

        #endregion

        #region Report sharing

        /// <summary>
        /// Sharing methods that take a reportId reject Guid.Empty before the call.
        /// </summary>
        public IEnumerable<ReportSharingIdentity> ReadReportSharingGetSharedMembership(Guid reportId)
        {
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(reportId));

            return Invoke(() => Channel.ReadReportSharingGetSharedMembership(reportId));
        }

        /// <summary>
        /// A null identityType is passed through as null rather than defaulted.
        /// </summary>
        public IEnumerable<ReportSharingIdentity> ReadReportSharingIdentities(IdentityType? identityType)
        {
            return Invoke(() => Channel.ReadReportSharingIdentities(identityType));
        }

        /// <summary>
        /// userIds and groupIds are not checked, so null lists reach the service together with
        /// isSharedGlobally.
        /// </summary>
        public void ShareReport(Guid reportId, List<long> userIds, List<long> groupIds, bool isSharedGlobally)
        {
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(reportId));

            Invoke(() => Channel.ShareReport(reportId, userIds, groupIds, isSharedGlobally));
        }

        public void RemoveReportSharing(Guid reportId, List<long> userIds, List<long> groupIds)
        {
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(reportId));

            Invoke(() => Channel.RemoveReportSharing(reportId, userIds, groupIds));
        }

        #endregion

        #region User is admin
        public bool IsCurrentUserAdmin()
        {
            return Invoke(() => Channel.IsCurrentUserAdmin());
        }
        #endregion

        #region Ownership

        /// <summary>
        /// There is no Guid.Empty check here, while ReadReportOwner below has one;
        /// transferRunHistory is forwarded as given.
        /// </summary>
        public void TransferReportOwnership(Guid reportId, long userId, bool transferRunHistory)
        {
            Invoke(() => Channel.TransferReportOwnership(reportId, userId, transferRunHistory));
        }

        public User ReadReportOwner(Guid reportId)
        {
            if (reportId.Equals(Guid.Empty))
                throw new ArgumentOutOfRangeException(nameof(reportId));

            return Invoke(() => Channel.ReadReportOwner(reportId));
        }
        public void TransferScheduledTaskOwnership(long scheduledTaskId, long userId)
        {
            Invoke(() => Channel.TransferScheduledTaskOwnership(scheduledTaskId, userId));
        }

        public UserReportAccessStatus ReadUserReportAccessStatus(Guid reportId)
        {
            return Invoke(() => Channel.ReadUserReportAccessStatus(reportId));
        }

        /// <summary>
        /// Same rule as ReadScheduledTask: negative ids throw ArgumentException and zero passes.
        /// </summary>
        public User ReadScheduledTaskOwner(long taskId)
        {
            if (taskId < 0)
                throw new ArgumentException(nameof(taskId));

            return Invoke(() => Channel.ReadScheduledTaskOwner(taskId));
        }

        public IEnumerable<EmailAddress> ReadUserEmailAddresses()
        {
            return Invoke(() => Channel.ReadUserEmailAddresses());
        }
        public bool IsSmtpConfigured()
        {
            return Invoke(() => Channel.IsSmtpConfigured());
        }

        public bool ProcessAuthorizationCodeForEmail(string authCode)
        {
            return Invoke(() => Channel.ProcessAuthorizationCodeForEmail(authCode));
        }
        public bool IsUserEmailConfigured()
        {
            return Invoke(() => Channel.IsUserEmailConfigured());
        }

        /// <summary>
        /// All five arguments are checked in order, and the first failure throws. Strings that are
        /// null, empty or whitespace-only count as missing and raise ArgumentNullException. For
        /// example, a "to" of "  " throws before subject or body are looked at.
        /// </summary>
        public bool SendTestSmtpEmail(ServiceSmtpSettings serviceSettings, UserSmtpSettings userSettings, string to, string subject, string body)
        {
            if (serviceSettings == null)
                throw new ArgumentNullException(nameof(serviceSettings));

            if (userSettings == null)
                throw new ArgumentNullException(nameof(userSettings));

            if (string.IsNullOrWhiteSpace(to))
                throw new ArgumentNullException(nameof(to));

            if (string.IsNullOrWhiteSpace(subject))
                throw new ArgumentNullException(nameof(subject));

            if (string.IsNullOrWhiteSpace(body))
                throw new ArgumentNullException(nameof(body));

            return Invoke(() => Channel.SendTestSmtpEmail(serviceSettings, userSettings, to, subject, body));
        }

        /// <summary>
        /// Uses the same string rules as SendTestSmtpEmail, without the settings objects.
        /// </summary>
        public bool SendTestMicrosoft365Email(string to, string subject, string body)
        {
            if (string.IsNullOrWhiteSpace(to))
                throw new ArgumentNullException(nameof(to));

            if (string.IsNullOrWhiteSpace(subject))
                throw new ArgumentNullException(nameof(subject));

            if (string.IsNullOrWhiteSpace(body))
                throw new ArgumentNullException(nameof(body));

            return Invoke(() => Channel.SendTestMicrosoft365Email(to, subject, body));
        }

        public bool SignOutOfMicrosoft365Email()
        {
            return Invoke(() => Channel.SignOutOfMicrosoft365Email());
        }
        /// <summary>
        /// Null and empty arrays are both treated as missing and raise ArgumentNullException, so
        /// cancelling with no ids never reaches the channel.
        /// </summary>
        public void CancelScheduledTasks(params long[] scheduledTaskIds)
        {
            if (scheduledTaskIds == null || scheduledTaskIds.Length == 0)
                throw new ArgumentNullException(nameof(scheduledTaskIds));

            Invoke(() => Channel.CancelScheduledTasks(scheduledTaskIds));
        }
        
        public Identity ReadCurrentUserIdentity()
        {
            return Invoke(() => Channel.ReadCurrentUserIdentity());
        }

        #endregion

        #region Folders

        public Folder AddFolder(Folder folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            return Invoke(() => Channel.AddFolder(folder));
        }

        /// <summary>
        /// As with CancelScheduledTasks, an empty array throws ArgumentNullException rather than
        /// being forwarded.
        /// </summary>
        public void DeleteFolders(params Guid[] ids)
        {
            if (ids == null || ids.Length == 0)
                throw new ArgumentNullException(nameof(ids));

            Invoke(() => Channel.DeleteFolders(ids));
        }

        /// <summary>
        /// id is nullable and forwarded as is, including null; recursive defaults to true.
        /// </summary>
        public Folder ReadFolder(Guid? id, bool isAdmin = false, bool recursive = true)
        {
            return Invoke(() => Channel.ReadFolder(id, isAdmin, recursive));
        }

        /// <summary>
        /// The search string is not checked, so null or empty text reaches the service.
        /// </summary>
        public Folder SearchFolders(string search, bool searchAllReports = false)
        {
            return Invoke(() => Channel.SearchFolders(search, searchAllReports));
        }

        public void UpdateFolder(Folder folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            Invoke(() => Channel.UpdateFolder(folder));
        }

        /// <summary>
        /// Only the context reference is checked; its contents are forwarded without inspection.
        /// </summary>
        public void MoveItem(MoveItemContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            Invoke(() => Channel.MoveItem(context));
        }

        /// <summary>
        /// Rejects null or empty ids; enabling is passed through, true or false, for all the ids in
        /// one call.
        /// </summary>
        public void ToggleScheduledTasksEnabled(long[] ids, bool enabling)
        {
            if (ids == null || ids.Length == 0)
                throw new ArgumentNullException(nameof(ids));

            Invoke(() => Channel.ToggleScheduledTasksEnabled(ids, enabling));
        }

        #endregion

        #region Settings

        public SmtpSettings ReadSmtpSettings()
        {
            return Invoke(() => Channel.ReadSmtpSettings());
        }

        public void SaveSmtpSettings(SmtpSettings smtpSettings)
        {
            if (smtpSettings == null)
                throw new ArgumentNullException(nameof(smtpSettings));

            Invoke(() => Channel.SaveSmtpSettings(smtpSettings));
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so unlike SendTestSmtpEmail a whitespace-only to, subject or body
        /// passes the check and is sent.
        /// </summary>
        public bool SendTestEmail(string to, string subject, string body)
        {
            if (string.IsNullOrEmpty(to))
                throw new ArgumentNullException(nameof(to));

            if (string.IsNullOrEmpty(subject))
                throw new ArgumentNullException(nameof(subject));

            if (string.IsNullOrEmpty(body))
                throw new ArgumentNullException(nameof(body));

            return Invoke(() => Channel.SendTestEmail(to, subject, body));
        }

        #endregion

        #region Conversion

        public void RestartConversionTasks()
        {
            Invoke(() => Channel.RestartConversionTasks());
        }

        /// <summary>
        /// Only the name is required, and it must contain a non-whitespace character; reportId and
        /// parentFolderId may be null and are forwarded as null.
        /// </summary>
        public ReportNameConflictResult IsUniqueReportNameForUser(Guid? reportId, Guid? parentFolderId, string reportNameToFind)
        {
            if (string.IsNullOrWhiteSpace(reportNameToFind))
                throw new ArgumentNullException(nameof(reportNameToFind));

            return Invoke(() => Channel.IsUniqueReportNameForUser(reportId, parentFolderId, reportNameToFind));
        }

        public ReportRunInfo ReadReportRun(long id)
        {
            return Invoke(() => Channel.ReadReportRun(id));
        }

        /// <summary>
        /// These expression-bodied forwarders have no argument checks, so a null settings object
        /// reaches the service.
        /// </summary>
        public void SaveGeneralSettings(Shared.Models.GeneralSettings settings) => Invoke(() => Channel.SaveGeneralSettings(settings));

        public Shared.Models.GeneralSettings ReadGeneralSettings() => Invoke(() => Channel.ReadGeneralSettings());

        #endregion
    }
}
