/*
 * Represents a user or group account with identity, contact, mail, login and preference fields. It
 * also has navigation collections for everything tied to the user across data sources, dashboards,
 * reports, scheduled tasks and budgets. The constructor creates every collection as an empty
 * HashSet, so code can add related items to a new user at once. DefaultDataSource is the only
 * single reference and stays null until it is set. Several related types appear twice under
 * different roles, so each role must be reached through its own property.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class UserEntity
    {
        public UserEntity()
        {
            UserDrilldownViews = new HashSet<UserDrilldownView>();
            UserFavorites = new HashSet<UserFavorite>();
            UserSettings = new HashSet<UserSetting>();
            MachineSettings = new HashSet<MachineSetting>();
            // LockedDashboards and Dashboards are separate sets of DashboardEntity, and adding to
            // one does not add to the other.
            LockedDashboards = new HashSet<DashboardEntity>();
            Dashboards = new HashSet<DashboardEntity>();
            DataSources = new HashSet<DataSource>();
            UserReportOptions = new HashSet<UserReportOption>();
            ReportVersions = new HashSet<ReportVersionEntity>();
            ScheduledTasks = new HashSet<ScheduledTaskEntity>();
            ReportRuns = new HashSet<ReportRun>();
            // SharedReports and OwnedReports both hold ReportEntity, so a report's role toward
            // this user depends on which set holds it.
            SharedReports = new HashSet<ReportEntity>();
            OwnedReports = new HashSet<ReportEntity>();
            // Budgets and UserBudgets are two distinct BudgetEntity sets, kept apart in the same
            // way.
            Budgets = new HashSet<BudgetEntity>();
            // ApprovalAssignments and ContributingAssignments both hold BudgetFormAssignment,
            // split by the user's role in each assignment.
            ApprovalAssignments = new HashSet<BudgetFormAssignment>();
            ContributingAssignments = new HashSet<BudgetFormAssignment>();
            UserWebPermissions = new HashSet<UserWebPermission>();
            UserBudgets = new HashSet<BudgetEntity>();
            BudgetCommentViews = new HashSet<BudgetCommentView>();
            BudgetComments = new HashSet<BudgetComment>();
        }

        public long Id { get; set; }

        public string Domain { get; set; }

        public int Type { get; set; }

        public bool CanCreateDataSources { get; set; }

        public string Name { get; set; }

        public bool IsGroupUser { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }

        public byte[] ActivationToken { get; set; }

        /// <summary>
        /// SmtpFrom, SmtpUsername and SmtpPassword are plain strings stored per user, so each user
        /// can carry their own mail sender values.
        /// </summary>
        public string SmtpFrom { get; set; }

        public string SmtpUsername { get; set; }

        public string SmtpPassword { get; set; }

        /// <summary>
        /// Nullable, so an unanswered choice (null) stays distinct from true and false.
        /// </summary>
        public bool? CeipOptIn { get; set; }

        public Guid CeipUserId { get; set; }

        /// <summary>
        /// Null when no login date has been recorded.
        /// </summary>
        public DateTime? LastLoginDate { get; set; }

        public bool Removed { get; set; }

        public int ReportOpenType { get; set; }

        public string O365EmailAddress { get; set; }

        public string DomainId { get; set; }

        public string Secret { get; set; }

        public string Salt { get; set; }

        /// <summary>
        /// Uuid is a Guid kept separate from the long Id, so each user carries two independent
        /// identifiers.
        /// </summary>
        public Guid Uuid { get; set; }

        public virtual ICollection<UserDrilldownView> UserDrilldownViews { get; set; }

        public virtual ICollection<UserFavorite> UserFavorites { get; set; }

        public virtual ICollection<UserSetting> UserSettings { get; set; }

        public virtual DataSource DefaultDataSource { get; set; }

        public virtual ICollection<MachineSetting> MachineSettings { get; set; }

        public virtual ICollection<DashboardEntity> LockedDashboards { get; set; }

        public virtual ICollection<DashboardEntity> Dashboards { get; set; }

        public virtual ICollection<DataSource> DataSources { get; set; }

        public virtual ICollection<UserReportOption> UserReportOptions { get; set; }

        public virtual ICollection<ReportVersionEntity> ReportVersions { get; set; }

        public virtual ICollection<ScheduledTaskEntity> ScheduledTasks { get; set; }

        public virtual ICollection<ReportRun> ReportRuns { get; set; }

        public virtual ICollection<ReportEntity> SharedReports { get; set; }

        public virtual ICollection<ReportEntity> OwnedReports { get; set; }

        public virtual ICollection<BudgetEntity> Budgets { get; set; }

        public virtual ICollection<BudgetFormAssignment> ApprovalAssignments { get; set; }

        public virtual ICollection<BudgetFormAssignment> ContributingAssignments { get; set; }

        public virtual ICollection<UserWebPermission> UserWebPermissions { get; set; }

        public virtual ICollection<BudgetEntity> UserBudgets { get; set; }

        public virtual ICollection<BudgetCommentView> BudgetCommentViews { get; set; }

        public virtual ICollection<BudgetComment> BudgetComments { get; set; }
    }
}
