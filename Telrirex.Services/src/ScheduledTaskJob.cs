/*
 * Runs one stored scheduled task when Quartz fires its job and sends each finished report by
 * email. BuildJob puts the task id into the job data; Execute reads it back and hands it, with an
 * SMTP mailer, to ExecuteQuartzJob. ExecuteQuartzJob calls ExecuteTask and then stores the job's
 * next trigger time. ExecuteTask loads the task and resolves the runner's data sources through an
 * impersonation token. It then creates one pending ReportRun per report and starts the runs in the
 * background. As each run completes, Distribute emails its output on its own database context.
 */
using Telrirex.Data;
using BelviDor.Database.Entities;
using Jet.Encryption;
using Telrirex.Services.Client;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Identity;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Quartz;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;

namespace Telrirex.Services
{
    internal class ScheduledTaskJob : IJob
    {
        #region Constants

        public const string TaskIdKey = "ScheduledTaskId";
        public const string GroupKey = "ScheduledTaskJob";

        private const string ClassName = "ScheduledTaskJob";

        private const string Salt = "SALT_PLACEHOLDER";
        private const string Passphrase = "PASSPHRASE_PLACEHOLDER";

        #endregion Constants

        #region Execute Methods

        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // The id is stored as a string by BuildJob, so a missing or non-numeric value makes
            // long.Parse throw before any work starts.
            long taskId = long.Parse(((StringKeyDirtyFlagMap)context.JobDetail.JobDataMap).GetString(TaskIdKey));
            ServiceLogger.LogEnterMethod(ClassName, nameof(Execute), "Task: {0}", taskId);

            SmtpMailer mailer = new SmtpMailer(JetServicesSettings.Instance.SmtpServer, JetServicesSettings.Instance.SmtpPort, JetServicesSettings.Instance.SmtpSendTimeout, JetServicesSettings.Instance.SmtpUseSsl);
            ScheduledTaskJob.ExecuteQuartzJob(taskId, context, mailer);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// A task that no longer exists, or that has no user, ends the run quietly without changing
        /// any rows.
        /// </summary>
        public static void ExecuteTask(long taskId, IMailer mailer, Guid sessionId)
        {
            string decryptedServiceTierUsername = null;

            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                ScheduledTaskEntity taskEntity = entities.ScheduledTaskEntities.Find(taskId);
                if (taskEntity == null)
                    return;

                decryptedServiceTierUsername = taskEntity.Username.Decrypt();

                UserEntity taskRunner = taskEntity.User;
                if (taskRunner == null)
                    return;

                ServiceLogger.LogEnterMethod(ClassName, nameof(ExecuteTask), "Executing task ID: '{0}' for user: '{1}'.", taskId, decryptedServiceTierUsername);


                bool refreshPivotTables;

                DataSourceSettings[] dataSources;
                try
                {
                    // An authentication fault is recorded on the task and rethrown, so no report
                    // runs are created and ExecuteQuartzJob does not update NextRunTime.
                    dataSources = GetUserDataSourceSettings(taskRunner.Uuid, entities);
                }
                catch (Exception ex) when (ex is FaultException<UserCredentialsNotFoundFault> || ex is FaultException<InvalidCredentialsFault>)
                {
                    taskEntity.ErrorStatus = (short)ServiceRunError.Authentication;
                    entities.SaveChanges();

                    throw;
                }

                // Analytics are sent only when the runner's activation token parses.
                SendSystemInfoToAnalytics(taskRunner, sessionId);

                // This value is only written to the database by the SaveChanges calls that follow.
                taskEntity.LastRunTime = DateTime.UtcNow;

                Dictionary<long, IEnumerable<ReportOption>> reportOptions = new Dictionary<long, IEnumerable<ReportOption>>();
                foreach (ReportEntity report in taskEntity.Reports)
                {
                    ReportVersionEntity currentVersion = report.CurrentVersion();

                    ReportRun reportRun = new ReportRun()
                    {
                        ReportVersionId = currentVersion.Id,
                        UserId = taskRunner.Id,
                        Status = (short)ReportStatus.Pending,
                        ScheduledTaskId = taskEntity.Id,
                        Runtime = DateTime.UtcNow,
                        ReportRunOutput = new ReportRunOutput(),
                    };
                    currentVersion.ReportRuns.Add(reportRun);

                    // reportRun.Id is read below as the dictionary key, so each run is saved
                    // before its Id is used.
                    entities.SaveChanges();

                    // Option definitions are walked in Sort order, and only those the task gives a
                    // value for are passed on. For example, definitions A, B and C with task
                    // values for A and C give run options A then C.
                    ICollection<ReportOption> reportOptionDefinitions = currentVersion.Options.OrderBy(o => o.Sort).ToList().ToModel();
                    List<ReportOption> reportRunOptions = new List<ReportOption>();
                    foreach (ReportOption reportOption in reportOptionDefinitions)
                    {
                        ScheduledTaskReportOption scheduledTaskReportOption = taskEntity.ScheduledTaskReportOptions.FirstOrDefault(r => r.OptionId == reportOption.Id);
                        if (scheduledTaskReportOption != null)
                        {
                            reportRunOptions.Add(new ReportOption(scheduledTaskReportOption.ReportOption.Id, scheduledTaskReportOption.ReportOption.Title, scheduledTaskReportOption.Value, scheduledTaskReportOption.ReportOption.HasLookup, scheduledTaskReportOption.ReportOption.IsDataSource));
                        }
                    }

                    reportOptions.Add(reportRun.Id, reportRunOptions);
                }

                // The error status is reset for this run; Distribute may later set it to Email if
                // sending fails.
                taskEntity.ErrorStatus = (short)ServiceRunError.None;

                try
                {
                    entities.SaveChanges();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // The final save can hit a concurrency conflict. If the task row still exists
                    // in the database, the run stops here before any report is started. If the row
                    // is gone, a warning is written to the Application event log and the reports
                    // still run.
                    if (ex.Entries.Single().GetDatabaseValues() != null)
                        return;

                    using (var eventLog = new EventLog("Application"))
                    {
                        eventLog.Source = Assembly.GetExecutingAssembly().FullName;
                        eventLog.WriteEntry("ScheduledTaskJob.ExecuteTask() caught an DbUpdateConcurrencyException : " + ex.Message, EventLogEntryType.Warning, 2000, 100);
                    }
                }

                // A blank culture passes null to each run.
                CultureInfo reportCulture = !string.IsNullOrWhiteSpace(taskEntity.ReportCulture) ? new CultureInfo(taskEntity.ReportCulture) : null;

                // A missing or unparseable RefreshPivotTables setting defaults to true.
                if (!bool.TryParse(ServiceSettings.Instance["RefreshPivotTables"], out refreshPivotTables))
                    refreshPivotTables = true;

                // One RunReportTask is started per saved run, keyed by its ReportRun id with that
                // run's options. The budgets flag is true only when the activation token parses
                // and one of its connectors contains "BUDGETS" in any case; the == true turns a
                // null token into false. Distribute is the completion callback for each task.
                TaskManager.StartTasks(reportOptions.Select(r => new RunReportTask(r.Key, taskRunner.Id, taskRunner.Uuid, sessionId, JetServicesSettings.Instance.PipeClientTimeout,
                                                                                      ServiceSettings.Instance["ServiceTierHost"], int.Parse(ServiceSettings.Instance["HttpsPort"]), ServiceSettings.Instance["JetHubUrl"], GetActivationToken(taskRunner)?.Connectors.Any(c => c.IndexOf("BUDGETS", StringComparison.OrdinalIgnoreCase) >= 0) == true,
                                                                                      refreshPivotTables, dataSources, reportCulture, r.Value)), (runReportTask) =>
                {
                    Distribute(runReportTask, taskEntity.Id, taskEntity.EmailTo, taskEntity.EmailSubject, taskEntity.EmailBody, taskEntity.OwnerId ?? 0, mailer);
                });
            }
        }

        #endregion Execute Methods

        #region Public Methods

        /// <summary>
        /// The job is identified by the task id within GroupKey, and that id is carried in the job
        /// data for Execute to read. StoreDurably keeps the job stored even when it has no
        /// triggers.
        /// </summary>
        public static IJobDetail BuildJob(ScheduledTask task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));

            ServiceLogger.AddLogEntry(ClassName, nameof(BuildJob), "Creating schedule job for scheduled task '{0}' (ID: {1}).", task.Name, task.Id);
            JobBuilder jobBuilder = JobBuilder.Create<ScheduledTaskJob>();
            jobBuilder.WithIdentity(task.Id.ToString(), ScheduledTaskJob.GroupKey);
            jobBuilder.UsingJobData(ScheduledTaskJob.TaskIdKey, task.Id.ToString());
            jobBuilder.StoreDurably();
            return jobBuilder.Build();
        }

        #endregion Public Methods

        #region Private Methods

        private static void SendSystemInfoToAnalytics(UserEntity user, Guid sessionId)
        {
            if (GetActivationToken(user) != null)
            {
                ServiceAnalyticsManager.Instance.LogSystemInfo(user.CeipUserId, user.CeipOptIn.HasValue ? user.CeipOptIn.Value : false);
            }
        }

        /// <summary>
        /// Any failure in decoding or parsing returns null, including a null ActivationToken byte
        /// array, which makes Encoding.GetString throw. Callers treat null as having no token.
        /// </summary>
        private static ActivationToken GetActivationToken(UserEntity user)
        {
            try
            {
                return ActivationToken.Parse(Encoding.Unicode.GetString(user.ActivationToken));
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Runs as the completion callback of a report task, so it opens its own context instead of
        /// sharing the one used by ExecuteTask. Every exception is caught: the task's ErrorStatus
        /// is set to Email and the exception is logged, never rethrown.
        /// </summary>
        private static void Distribute(ICancellableTask runReportTask, long scheduledTaskId, string emailTo, string emailSubject, string emailBody, long ownerId, IMailer mailer)
        {
            ServiceLogger.LogEnterMethod(ClassName, nameof(Distribute), "Report Run ID: {0}, Scheduled Task ID: {1}", runReportTask.TaskId, scheduledTaskId);

            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                try
                {
                    ReportRun reportRun = entities.ReportRuns.Find(runReportTask.TaskId);
                    // A cancelled run, or a task with no recipients, sends nothing. A missing run
                    // falls through to the ArgumentException below and is recorded as an Email
                    // error.
                    if (reportRun != null && (reportRun.Status == (short)ReportStatus.Cancelled || string.IsNullOrWhiteSpace(emailTo)))
                        return;

                    UserEntity user = entities.FindUser(ownerId);

                    if (reportRun == null)
                        throw new ArgumentException("The ReportRun was not found.");
                    if (reportRun.UserId != ownerId)
                        throw new InvalidOperationException("The ScheduledTask Owner ID did not match the ReportRun User ID.");
                    if (user == null)
                        throw new ArgumentException("The User was not found.");
                    // An unusable mailer is logged but returns without marking the task's error
                    // status.
                    if (!mailer.HasValidSettings())
                    {
                        Type mailerType = mailer.GetType();
                        ServiceLogger.LogException(new InvalidOperationException(string.Format("The mailer of type '{0}' is insufficiently configured for use in distributing run ID '{1}'.", mailerType, runReportTask.TaskId)), ClassName, nameof(Distribute));
                        return;
                    }

                    using (MemoryStream reportContent = new MemoryStream(reportRun.ReportRunOutput.Output))
                    {
                        // The attachment is named after the report, so a report named "Sales" is
                        // sent as "Sales.xlsx".
                        string reportName = reportRun.ReportVersion.Report.Name + ".xlsx";

                        SmtpSettings smtpSettings = new SmtpSettings(user.SmtpFrom, user.SmtpUsername, user.SmtpPassword);

                        string smtpUsername = smtpSettings.GetDecryptedSmtpUsername();
                        string smtpPassword = smtpSettings.GetDecryptedSmtpPassword();

                        IEnumerable<EmailAddress> toEmailAddresses = entities.GetEmailAddresses(emailTo);
                        EmailAddress fromEmailAddress = new EmailAddress(user.FullName ?? user.Name, smtpSettings.GetDecryptedSmtpFrom());
                        MessageInfo messageInfo = new MessageInfo(toEmailAddresses, fromEmailAddress, emailSubject, emailBody);
                        messageInfo.Attachments.Add(new AttachmentInfo(reportContent, reportName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));

                        // Mail is sent unless every resolved address is blank; an empty address
                        // list also sends nothing.
                        bool sendEmails = toEmailAddresses.All(a => string.IsNullOrWhiteSpace(a.Address));
                        if (!sendEmails)
                        {
                            // A blank SMTP username sends with no credentials.
                            if (string.IsNullOrEmpty(smtpUsername))
                            {
                                mailer.Send(messageInfo, null);
                            }
                            else
                            {
                                mailer.Send(messageInfo, new NetworkCredential(smtpUsername, smtpPassword));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ScheduledTaskEntity taskEntity = entities.ScheduledTaskEntities.Find(scheduledTaskId);
                    if (taskEntity != null)
                    {
                        taskEntity.ErrorStatus = (short)ServiceRunError.Email;
                        entities.SaveChanges();
                    }

                    ServiceLogger.LogException(ex, ClassName, nameof(Distribute));
                }
            }
        }

        /// <summary>
        /// Each firing gets a new session id, which is shared by all report runs of that firing.
        /// </summary>
        private static void ExecuteQuartzJob(long taskId, IJobExecutionContext context, IMailer mailer)
        {
            ServiceLogger.LogEnterMethod(ClassName, nameof(ExecuteQuartzJob));

            Guid sessionId = Guid.NewGuid();
            ScheduledTaskJob.ExecuteTask(taskId, mailer, sessionId);

            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                ScheduledTaskEntity scheduledTask = entities.ScheduledTaskEntities.Find(taskId);
                // After the run, the first trigger time returned for this job is stored as the
                // task's NextRunTime. If the task is gone or no time is returned, nothing is
                // saved.
                IEnumerable<DateTime> nextRunTimes = ScheduledEventMaster.GetSortedTriggerTimesOfJob(context.JobDetail);

                if (scheduledTask != null && nextRunTimes.Any())
                {
                    scheduledTask.NextRunTime = nextRunTimes.First();
                    entities.SaveChanges();
                }
            }
        }

        private static DataSourceSettings[] GetUserDataSourceSettings(Guid userUuid, JetServiceEntities entities)
        {
            // Both asynchronous calls are blocked on with .Result, so a failure surfaces as an
            // AggregateException rather than the inner fault type.
            string token = IdentityServerClient.Create(new JstImpersonationClientConfiguration(userUuid)).GetImpersonationToken(userUuid.ToString()).Result;

            // Standard Uri combining applies here. If the JetHubUrl path ends in a slash, the
            // relative path is appended. Without the slash, its last segment is replaced.
            Uri issuerUri = new Uri(new Uri(ServiceSettings.Instance["JetHubUrl"]), "identity/.well-known/openid-configuration");
            OpenIdConnectConfiguration openIdConfig = new ConfigurationManager<OpenIdConnectConfiguration>(issuerUri.AbsoluteUri, new OpenIdConnectConfigurationRetriever()).GetConfigurationAsync().Result;

            var validationParams = new TokenValidationParameters
            {
                NameClaimType = "jst_login_username",
                RoleClaimType = "role",
                ValidateAudience = false,
                ValidateIssuer = false,
                ValidateLifetime = false,
                IssuerSigningKeys = openIdConfig.SigningKeys
            };

            // With MapInboundClaims false, claim types keep the names written in the token, which
            // is what the NameClaimType and RoleClaimType values above rely on.
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var user = handler.ValidateToken(token, validationParams, out SecurityToken validatedToken);
            AuthorizationManager authorizationManager = new AuthorizationManager(new JetPrincipal(user), entities);

            return authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);
        }

        #endregion Private Methods
    }
}
