/*
 * Declares the WCF service contract through which clients manage reports, report versions and
 * runs, scheduled tasks, report sharing, folders, and email and general settings. Every method is
 * a request-reply operation: a void return still makes the client wait for completion and lets it
 * receive a fault. Each OperationContract Name fixes that operation's name on the wire. Each
 * FaultContract list names the typed faults a client can catch as FaultException detail for that
 * call. Reports and folders are addressed by Guid, while report versions, report runs and
 * scheduled tasks are addressed by long. Every operation declares TelrirexUnexpectedFault,
 * IncompatibleClientForServiceFault and ExpiredLoginFault, so clients can handle those three
 * uniformly.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using Telrirex.Services.Shared.Web;

namespace Telrirex.Services.Shared
{
    /// <summary>
    /// The ServiceContract Name keeps the contract name in metadata apart from the interface's C#
    /// name. The Namespace feeds the default action URIs and the metadata namespace, so changing
    /// either breaks clients built against the current values. The custom behavior attribute is
    /// given this interface's own type. The interface has no access modifier, so it is internal to
    /// its assembly.
    /// </summary>
    [ServiceTierContractBehavior(typeof(IReportService))]
    [ServiceContract(Name = "IReportService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    interface IReportService
    {
        #region Report Endpoints
        /// <summary>
        /// UpdateReport takes a whole Report and returns nothing, so success is signalled only by
        /// the absence of a fault. A fault type must be listed on an operation for clients to catch
        /// it as that typed FaultException, so any new fault thrown here needs a FaultContract
        /// line. Besides the common three, its list includes ReportOwnershipRequiredFault and
        /// InsufficientDataSourcePermissionFault.
        /// </summary>
        [OperationContract(Name = "UpdateReport")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateReport(Report report);

        /// <summary>
        /// UploadReport takes one ReportUploadContext instead of separate parameters, so data
        /// members can be added to that contract without changing this operation's signature. It
        /// lists the three credential faults (UserCredentialsNotFoundFault,
        /// InvalidCredentialsFault, BcCredentialsNotFoundFault). It is the only operation here that
        /// declares UserHasNoDataSourcesFault.
        /// </summary>
        [OperationContract(Name = "UploadReport")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(UserHasNoDataSourcesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UploadReport(ReportUploadContext context);

        /// <summary>
        /// DeleteReports takes an array of report Guids in a single request. It declares
        /// ReportNotFoundFault, InadequatePrivilegesFault and ReportOwnershipRequiredFault
        /// alongside the common faults.
        /// </summary>
        [OperationContract(Name = "DeleteReports")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteReports(Guid[] ids);

        /// <summary>
        /// ReadReports has two optional parameters. C# substitutes the defaults at each compiled
        /// call site, so a caller using this interface that passes nothing sends isAdmin false and
        /// a null ReadReportsFilter. It takes no report id and declares no ReportNotFoundFault.
        /// </summary>
        [OperationContract(Name = "ReadReports")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<Report> ReadReports(bool isAdmin = false, ReadReportsFilter filters = null);

        /// <summary>
        /// ReadReportVersions lists versions for a report's Guid. The version-level operations in
        /// this contract, such as RunReportVersion, DownloadReportTemplate and
        /// RestoreReportVersion, take a long id instead.
        /// </summary>
        [OperationContract(Name = "ReadReportVersions")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ReportVersion> ReadReportVersions(Guid id);

        /// <summary>
        /// ReadReportVersionCulture returns a bare int for a report version's long id. Unlike
        /// DownloadReportTemplate, which also takes a version id, it lists InvalidCredentialsFault
        /// and BcCredentialsNotFoundFault.
        /// </summary>
        [OperationContract(Name = "ReadReportVersionCulture")]
        [FaultContract(typeof(ReportVersionNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        int ReadReportVersionCulture(long id);

        /// <summary>
        /// ReadReportRuns lists runs for a report's Guid and returns ReportRunInfo items. Single
        /// runs are then addressed by long through ReadReportRun, DownloadReportRunOutput,
        /// CancelReportRuns and DeleteReportRun.
        /// </summary>
        [OperationContract(Name = "ReadReportRuns")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ReportRunInfo> ReadReportRuns(Guid id);

        /// <summary>
        /// ReadReport returns one Report for a Guid. Its isAdmin parameter defaults to false for
        /// callers compiled against this interface, the same default ReadReports uses.
        /// </summary>
        [OperationContract(Name = "ReadReport")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Report ReadReport(Guid id, bool isAdmin = false);

        /// <summary>
        /// ReadReportForScheduledTask needs both the report's Guid and the scheduled task's long
        /// id. Because it can fail with either ReportNotFoundFault or ScheduledTaskNotFoundFault, a
        /// client tells which id was not found by the fault's type.
        /// </summary>
        [OperationContract(Name = "ReadReportForScheduledTask")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Report ReadReportForScheduledTask(Guid reportId, long scheduledTaskId);

        /// <summary>
        /// DownloadReportRunOutput returns one run's output as FileData, addressed by the run's
        /// long id. A bad id is covered by ReportRunNotFoundFault.
        /// </summary>
        [OperationContract(Name = "DownloadReportRunOutput")]
        [FaultContract(typeof(ReportRunNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        FileData DownloadReportRunOutput(long id);

        /// <summary>
        /// RunReports takes an array of report Guids and, unlike RunReport, no options or flags.
        /// Its fault list is identical to RunReport's. That list includes the three credential
        /// faults, so a run request can fail on credentials as well as on access checks.
        /// </summary>
        [OperationContract(Name = "RunReports")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        void RunReports(Guid[] ids);

        /// <summary>
        /// RunReport takes a collection of ReportOption values plus two required flags,
        /// updateDefaultOptions and runWithLogging. Neither flag has a default, so every caller
        /// must choose both explicitly.
        /// </summary>
        [OperationContract(Name = "RunReport")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        void RunReport(Guid id, IEnumerable<ReportOption> options, bool updateDefaultOptions, bool runWithLogging);

        /// <summary>
        /// RunReportVersion targets one version by long id and has updateDefaultOptions like
        /// RunReport, but no runWithLogging flag. Its not-found fault is ReportVersionNotFoundFault
        /// rather than ReportNotFoundFault.
        /// </summary>
        [OperationContract(Name = "RunReportVersion")]
        [FaultContract(typeof(ReportVersionNotFoundFault))]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void RunReportVersion(long id, IEnumerable<ReportOption> options, bool updateDefaultOptions);

        /// <summary>
        /// DownloadReportTemplate returns FileData for a version's long id, the same return type as
        /// DownloadReportRunOutput. Unlike RunReportVersion, it lists none of the credential
        /// faults.
        /// </summary>
        [OperationContract(Name = "DownloadReportTemplate")]
        [FaultContract(typeof(ReportVersionNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        FileData DownloadReportTemplate(long versionId);

        /// <summary>
        /// ReadReportOptionValues takes a long reportVersionId and returns a sequence of strings.
        /// Its fault list includes the three credential faults.
        /// </summary>
        [OperationContract(Name = "ReadReportOptionValues")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<string> ReadReportOptionValues(long reportVersionId);

        /// <summary>
        /// ReportOptionLookup takes one option's Guid together with a collection of ReportOption
        /// values and returns a ReportOptionLookupResult. It is the only operation that declares
        /// ReportOptionLookupInvalidFormulaFault, ReportOptionLookupFault,
        /// ReportOptionNotFoundFault and ReportOptionLookupNotDefinedFault, so clients must handle
        /// these here.
        /// </summary>
        [OperationContract(Name = "ReportOptionLookup")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(ReportOptionLookupInvalidFormulaFault))]
        [FaultContract(typeof(ReportOptionLookupFault))]
        [FaultContract(typeof(ReportOptionNotFoundFault))]
        [FaultContract(typeof(ReportOptionLookupNotDefinedFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        ReportOptionLookupResult ReportOptionLookup(Guid optionId, IEnumerable<ReportOption> options);

        /// <summary>
        /// CancelReports takes report Guids. Its fault list matches CancelReportVersions except for
        /// the not-found fault: ReportNotFoundFault here, ReportVersionNotFoundFault there.
        /// </summary>
        [OperationContract(Name = "CancelReports")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CancelReports(Guid[] ids);

        /// <summary>
        /// CancelReportVersions takes a long array of version ids, so report Guids cannot be passed
        /// to it by mistake.
        /// </summary>
        [OperationContract(Name = "CancelReportVersions")]
        [FaultContract(typeof(ReportVersionNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InsufficientDataSourcePermissionFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CancelReportVersions(long[] ids);

        /// <summary>
        /// RestoreReportVersion takes only a version's long id and returns nothing. It declares
        /// ReportOwnershipRequiredFault, as UpdateReport does, together with the three credential
        /// faults.
        /// </summary>
        [OperationContract(Name = "RestoreReportVersion")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(ReportVersionNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void RestoreReportVersion(long versionId);

        #endregion

        #region Scheduled Task Endpoints

        /// <summary>
        /// AddScheduledTask returns a ScheduledTask, while UpdateScheduledTasks is void.
        /// ScheduledTaskCredentialsInvalidFault is declared by exactly three operations: this one,
        /// RunScheduledTask and UpdateScheduledTasks.
        /// </summary>
        [OperationContract(Name = "AddScheduledTask")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ScheduledTaskCredentialsInvalidFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        ScheduledTask AddScheduledTask(ScheduledTask task);

        /// <summary>
        /// DeleteScheduledTasks takes a batch of scheduled task long ids and returns nothing.
        /// </summary>
        [OperationContract(Name = "DeleteScheduledTasks")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteScheduledTasks(long[] ids);

        /// <summary>
        /// RunScheduledTask takes one task's long id. Its faults cover task lookup, the task's own
        /// credentials, the three user credential faults, and M365EmailAuthenticationFailedFault,
        /// which no other operation declares.
        /// </summary>
        [OperationContract(Name = "RunScheduledTask")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ScheduledTaskCredentialsInvalidFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(M365EmailAuthenticationFailedFault))]
        void RunScheduledTask(long id);

        /// <summary>
        /// ReadScheduledTask returns one ScheduledTask for a long id, with
        /// ScheduledTaskNotFoundFault for an unknown id.
        /// </summary>
        [OperationContract(Name = "ReadScheduledTask")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        ScheduledTask ReadScheduledTask(long id);

        /// <summary>
        /// ReadScheduledTasks defaults isAdmin to false and request to null for compiled callers.
        /// GetScheduledTasksCount takes only isAdmin, so its count cannot be narrowed by a
        /// DataRequest the way this listing can.
        /// </summary>
        [OperationContract(Name = "ReadScheduledTasks")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false, DataRequest request = null);

        /// <summary>
        /// GetScheduledTasksCount returns an int and uses the same isAdmin default of false as
        /// ReadScheduledTasks.
        /// </summary>
        [OperationContract(Name = "GetScheduledTasksCount")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        int GetScheduledTasksCount(bool isAdmin = false);

        /// <summary>
        /// ReadUserReportAccessStatuses returns a dictionary keyed by report Guid with
        /// UserReportAccessStatus values, fetched in one round trip. ReadUserReportAccessStatus is
        /// the single-report form. Unlike this batch form, it declares ReportNotFoundFault.
        /// </summary>
        [OperationContract(Name = "ReadUserReportAccessStatuses")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<Guid> reportIds);

        /// <summary>
        /// ReadScheduledTasksByReport takes a report Guid, so an unknown report surfaces as
        /// ReportNotFoundFault rather than a task fault.
        /// </summary>
        [OperationContract(Name = "ReadScheduledTasksByReport")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ScheduledTask> ReadScheduledTasksByReport(Guid reportId);

        /// <summary>
        /// SearchScheduledTasks takes a free-text search plus searchAllScheduledTasks, which
        /// defaults to false for compiled callers. This parallels SearchFolders and its
        /// searchAllReports flag.
        /// </summary>
        [OperationContract(Name = "SearchScheduledTasks")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ScheduledTask> SearchScheduledTasks(string search, bool searchAllScheduledTasks = false);


        /// <summary>
        /// CancelReportRuns sits among the scheduled task operations but takes run long ids. Its
        /// not-found fault is ReportRunNotFoundFault.
        /// </summary>
        [OperationContract(Name = "CancelReportRuns")]
        [FaultContract(typeof(ReportRunNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CancelReportRuns(long[] ids);

        /// <summary>
        /// UpdateScheduledTasks takes several tasks in one call and returns nothing. It declares
        /// both ScheduledTaskNotFoundFault and ReportNotFoundFault, so clients must be ready for
        /// either kind of not-found.
        /// </summary>
        [OperationContract(Name = "UpdateScheduledTasks")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ScheduledTaskCredentialsInvalidFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateScheduledTasks(IEnumerable<ScheduledTask> scheduledTasks);

        #endregion

        #region Report Run Endpoints

        /// <summary>
        /// DeleteReportRun takes a single run's long id, while CancelReportRuns takes an array of
        /// run ids.
        /// </summary>
        [OperationContract(Name = "DeleteReportRun")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteReportRun(long reportRunId);
        #endregion

        #region Report Sharing Endpoints

        /// <summary>
        /// IsUniqueReportNameForUser returns a ReportNameConflictResult rather than a bool. Both
        /// reportId and parentFolderId are nullable, so callers may pass null for either alongside
        /// the name being checked.
        /// </summary>
        [OperationContract(Name = "IsUniqueReportNameForUser")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        ReportNameConflictResult IsUniqueReportNameForUser(Guid? reportId, Guid? parentFolderId, string reportNameToFind);

        /// <summary>
        /// ReadReportSharingGetSharedMembership returns ReportSharingIdentity items for one report
        /// Guid. That is the same element type ReadReportSharingIdentities returns.
        /// </summary>
        [OperationContract(Name = "ReadReportSharingGetSharedMembership")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ReportSharingIdentity> ReadReportSharingGetSharedMembership(Guid reportId);

        /// <summary>
        /// ReadReportSharingIdentities takes a nullable IdentityType and no report id, so null is a
        /// valid argument.
        /// </summary>
        [OperationContract(Name = "ReadReportSharingIdentities")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<ReportSharingIdentity> ReadReportSharingIdentities(IdentityType? identityType);

        /// <summary>
        /// ShareReport takes separate lists of user and group long ids plus an isSharedGlobally
        /// flag. It declares ReportOwnershipRequiredFault and InadequatePrivilegesFault.
        /// </summary>
        [OperationContract(Name = "ShareReport")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void ShareReport(Guid reportId, List<long> userIds, List<long> groupIds, bool isSharedGlobally);

        /// <summary>
        /// RemoveReportSharing takes the same two id lists as ShareReport but no global flag. Its
        /// fault list is identical to ShareReport's.
        /// </summary>
        [OperationContract(Name = "RemoveReportSharing")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void RemoveReportSharing(Guid reportId, List<long> userIds, List<long> groupIds);

        #endregion

        #region Admin Endpoints

        /// <summary>
        /// IsCurrentUserAdmin takes no arguments, so the user it reports on comes from the call's
        /// context rather than from a parameter.
        /// </summary>
        [OperationContract(Name = "IsCurrentUserAdmin")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool IsCurrentUserAdmin();

        /// <summary>
        /// TransferReportOwnership takes a report Guid, a target user's long id and a
        /// transferRunHistory flag. It declares ReportNameConflictFault and UserNotFoundFault.
        /// Along with ReadReportOwner and ReadScheduledTaskOwner, it is one of three operations
        /// here that declare no UnauthorizedUserFault.
        /// </summary>
        [OperationContract(Name = "TransferReportOwnership")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(ReportNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void TransferReportOwnership(Guid reportId, long userId, bool transferRunHistory);
        
        /// <summary>
        /// ReadReportOwner returns the User for a report Guid, with ReportNotFoundFault for an
        /// unknown report.
        /// </summary>
        [OperationContract(Name = "ReadReportOwner")]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        User ReadReportOwner(Guid reportId);

        /// <summary>
        /// TransferScheduledTaskOwnership takes a task's long id and a target user's long id.
        /// Unlike TransferReportOwnership, it has no run-history flag and it declares
        /// UnauthorizedUserFault.
        /// </summary>
        [OperationContract(Name = "TransferScheduledTaskOwnership")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void TransferScheduledTaskOwnership(long scheduledTaskId, long userId);

        #endregion

        #region Card Endpoints
        /// <summary>
        /// ReadUserReportAccessStatus returns one UserReportAccessStatus for a report Guid.
        /// </summary>
        [OperationContract(Name = "ReadUserReportAccessStatus")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        UserReportAccessStatus ReadUserReportAccessStatus(Guid reportId);
        #endregion

        #region Personal Settings Endpoints

        /// <summary>
        /// ReadScheduledTaskOwner returns a User for a task's long id. Its fault list matches
        /// ReadReportOwner's, with ScheduledTaskNotFoundFault in place of ReportNotFoundFault.
        /// </summary>
        [OperationContract(Name = "ReadScheduledTaskOwner")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        User ReadScheduledTaskOwner(long taskId);

        /// <summary>
        /// ReadUserEmailAddresses takes no arguments and returns EmailAddress items.
        /// </summary>
        [OperationContract(Name = "ReadUserEmailAddresses")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<EmailAddress> ReadUserEmailAddresses();

        /// <summary>
        /// ProcessAuthorizationCodeForEmail takes a single authorization code string and returns a
        /// bool. Office365AuthCodeToAccessTokenFault and DataSourceNotFoundFault are declared only
        /// on this operation.
        /// </summary>
        [OperationContract(Name = "ProcessAuthorizationCodeForEmail")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(Office365AuthCodeToAccessTokenFault))]
        bool ProcessAuthorizationCodeForEmail(string authCode);

        /// <summary>
        /// IsSmtpConfigured takes no arguments and returns a bool.
        /// </summary>
        [OperationContract(Name = "IsSmtpConfigured")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool IsSmtpConfigured();


        /// <summary>
        /// IsUserEmailConfigured also takes no arguments and returns a bool, with the same fault
        /// list as IsSmtpConfigured.
        /// </summary>
        [OperationContract(Name = "IsUserEmailConfigured")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool IsUserEmailConfigured();

        /// <summary>
        /// SendTestSmtpEmail takes both ServiceSmtpSettings and UserSmtpSettings objects alongside
        /// recipient, subject and body. SendTestEmail and SendTestMicrosoft365Email take only those
        /// last three.
        /// </summary>
        [OperationContract(Name = "SendTestSmtpEmail")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool SendTestSmtpEmail(ServiceSmtpSettings serviceSettings, UserSmtpSettings userSettings, string to, string subject,
            string body);

        /// <summary>
        /// SendTestMicrosoft365Email takes recipient, subject and body with no settings objects and
        /// returns a bool.
        /// </summary>
        [OperationContract(Name = "SendTestMicrosoft365Email")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool SendTestMicrosoft365Email(string to, string subject, string body);

        /// <summary>
        /// SignOutOfMicrosoft365Email takes no arguments and returns a bool.
        /// </summary>
        [OperationContract(Name = "SignOutOfMicrosoft365Email")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool SignOutOfMicrosoft365Email();

        /// <summary>
        /// CancelScheduledTasks takes an array of task long ids and declares
        /// ScheduledTaskNotFoundFault.
        /// </summary>
        [OperationContract(Name = "CancelScheduledTasks")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CancelScheduledTasks(long[] scheduledTaskIds);

        /// <summary>
        /// ReadCurrentUserIdentity takes no arguments and returns an Identity.
        /// </summary>
        [OperationContract(Name = "ReadCurrentUserIdentity")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Identity ReadCurrentUserIdentity();

        #endregion

        #region Folder Endpoints
        /// <summary>
        /// AddFolder returns a Folder and can fail with FolderNameConflictFault, which UpdateFolder
        /// and MoveItem also declare.
        /// </summary>
        [OperationContract(Name = "AddFolder")]
        [FaultContract(typeof(FolderNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Folder AddFolder(Folder folder);

        /// <summary>
        /// DeleteFolders takes an array of folder Guids. It is the only operation that declares
        /// FolderCannotBeDeletedFault.
        /// </summary>
        [OperationContract(Name = "DeleteFolders")]
        [FaultContract(typeof(FolderCannotBeDeletedFault))]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteFolders(Guid[] ids);

        /// <summary>
        /// ReadFolder takes a nullable id. For compiled callers it defaults isAdmin to false and
        /// recursive to true, so a call passing only an id requests the recursive, non-admin read.
        /// </summary>
        [OperationContract(Name = "ReadFolder")]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Folder ReadFolder(Guid? id, bool isAdmin = false, bool recursive = true);

        /// <summary>
        /// SearchFolders returns a single Folder rather than a sequence. Its searchAllReports flag
        /// defaults to false.
        /// </summary>
        [OperationContract(Name = "SearchFolders")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Folder SearchFolders(string search, bool searchAllReports = false);

        /// <summary>
        /// UpdateFolder takes a Folder and returns nothing, failing with FolderNotFoundFault or
        /// FolderNameConflictFault among others.
        /// </summary>
        [OperationContract(Name = "UpdateFolder")]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(FolderNameConflictFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateFolder(Folder folder);

        /// <summary>
        /// MoveItem takes a MoveItemContext and declares not-found and name-conflict faults for
        /// both folders and reports, plus ReportOwnershipRequiredFault. InvalidMoveOperationFault
        /// is declared only here.
        /// </summary>
        [OperationContract(Name = "MoveItem")]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(FolderNameConflictFault))]
        [FaultContract(typeof(ReportNotFoundFault))]
        [FaultContract(typeof(ReportNameConflictFault))]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(InvalidMoveOperationFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void MoveItem(MoveItemContext context);

        #endregion

        #region General Support
        /// <summary>
        /// ToggleScheduledTasksEnabled takes task long ids and an enabling flag, so one operation
        /// handles both enabling and disabling.
        /// </summary>
        [OperationContract(Name = "ToggleScheduledTasksEnabled")]
        [FaultContract(typeof(ScheduledTaskNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void ToggleScheduledTasksEnabled(long[] ids, bool enabling);

        /// <summary>
        /// ReadSmtpSettings returns the same SmtpSettings type that SaveSmtpSettings accepts.
        /// </summary>
        [OperationContract(Name = "ReadSmtpSettings")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        SmtpSettings ReadSmtpSettings();

        /// <summary>
        /// SaveSmtpSettings takes one SmtpSettings and returns nothing.
        /// </summary>
        [OperationContract(Name = "SaveSmtpSettings")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void SaveSmtpSettings(SmtpSettings smtpSettings);

        /// <summary>
        /// SendTestEmail takes recipient, subject and body and returns a bool.
        /// </summary>
        [OperationContract(Name = "SendTestEmail")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        bool SendTestEmail(string to, string subject, string body);

        /// <summary>
        /// DeleteReportVersion takes one version's long id. ReportOwnershipRequiredFault is its
        /// only fault beyond UnauthorizedUserFault and the common three.
        /// </summary>
        [OperationContract(Name = "DeleteReportVersion")]
        [FaultContract(typeof(ReportOwnershipRequiredFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteReportVersion(long reportVersionId);

        /// <summary>
        /// RestartConversionTasks takes no arguments and returns nothing. Its fault list includes
        /// the three credential faults.
        /// </summary>
        [OperationContract(Name = "RestartConversionTasks")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(BcCredentialsNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void RestartConversionTasks();

        /// <summary>
        /// ReadReportRun returns a single ReportRunInfo for a run's long id, the same element type
        /// ReadReportRuns returns in bulk.
        /// </summary>
        [OperationContract(Name = "ReadReportRun")]
        [FaultContract(typeof(ReportRunNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        ReportRunInfo ReadReportRun(long id);

        /// <summary>
        /// SaveGeneralSettings takes the same GeneralSettings type that ReadGeneralSettings
        /// returns.
        /// </summary>
        [OperationContract(Name = "SaveGeneralSettings")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void SaveGeneralSettings(GeneralSettings settings);

        /// <summary>
        /// ReadGeneralSettings takes no arguments and returns GeneralSettings.
        /// </summary>
        [OperationContract(Name = "ReadGeneralSettings")]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        GeneralSettings ReadGeneralSettings();

        #endregion
    }
}
