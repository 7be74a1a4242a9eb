/*
 * Maps a budget form assignment between the service-layer BudgetFormAssignmentModel and a view
 * model for MVC forms. The object constructor copies and formats the service fields, putting the
 * unassigned caption in place of a missing contributor, approver or owner name. It then calls
 * LoadAssignmentUsers to build one display entry per distinct person. ToModel goes the other way
 * and sends back only the editable fields, with the deadline rebuilt from its separate day and
 * time parts. The other two constructors start a new assignment and leave AssignmentUsers empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using PririNor.Web.Areas.Accounts.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Budgets.Models {
    [Obfuscation(Exclude = true)]
    public class BudgetFormAssignmentViewModel {
        /// <summary>
        /// Sets the new-assignment caption and -1 for the approver and contributor ids; OwnerId
        /// keeps its default of 0, and LoadAssignmentUsers is not called.
        /// </summary>
        public BudgetFormAssignmentViewModel() {
            Name = StringResources.NewAssignmentCaption;
            ApproverId = -1;
            ContributorId = -1;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, plus the three display names; no ids are
        /// taken, so only the names are filled.
        /// </summary>
        public BudgetFormAssignmentViewModel(string ownerName, string contributorName, string approverName) {
            Name = StringResources.NewAssignmentCaption;
            ApproverId = -1;
            ContributorId = -1;
            OwnerName = ownerName;
            ContributorName = contributorName;
            ApproverName = approverName;
        }

        public BudgetFormAssignmentViewModel(object assignmentModel) {
            // Null is rejected first so the type check below can report the received type; any
            // object that is not a BudgetFormAssignmentModel gets an ArgumentException naming both
            // types.
            if (assignmentModel == null) {
                throw new ArgumentNullException("assignmentModel");
            }

            var budgetFormModel = assignmentModel as BudgetFormAssignmentModel;
            if (budgetFormModel == null) {
                throw new ArgumentException(String.Format("Expected a {0}, received a {1} instead.", typeof(BudgetFormAssignmentModel), assignmentModel.GetType()));
            }

            Id = budgetFormModel.Id;
            Form = new BudgetFormViewModel(budgetFormModel.Form);
            FormId = budgetFormModel.FormId;
            FormName = budgetFormModel.Form.Name;
            ContributorId = budgetFormModel.ContributorId;
            // A null Contributor and an empty name both yield the unassigned caption.
            ContributorName = String.IsNullOrEmpty(budgetFormModel.Contributor?.Name) ? StringResources.UnassignedCaption : budgetFormModel.Contributor.Name;
            ApproverId = budgetFormModel.ApproverId;
            // The name comes from the Approvers entry whose Id equals ApproverId; when none
            // matches, the unassigned caption is used.
            ApproverName = budgetFormModel.Approvers.FirstOrDefault(a => a.Id == budgetFormModel.ApproverId)?.Name ?? StringResources.UnassignedCaption;
            Name = budgetFormModel.Name;
            Instructions = budgetFormModel.Instructions;
            // Both properties get the same deadline, rounded by ToNextHalfHourIncrement; the form
            // edits date and time separately, and ToModel joins them again.
            DeadlineDay = DeadlineTime = DateUtility.ToNextHalfHourIncrement(budgetFormModel.Deadline);
            LastSubmission = budgetFormModel.LastSubmission;
            BudgetingAmount = budgetFormModel.BudgetingAmount;
            RemainingBudgetingAmount = budgetFormModel.RemainingBudgetingAmount;
            Status = budgetFormModel.Status;
            StatusCaption = budgetFormModel.Status.ToCaptionString();
            // Each filter entry's Key becomes the FormFilter Name and its Value the FilterValue.
            FormFilters.AddRange(budgetFormModel.FormFilters.Select(f => new FormFilter { Name = f.Key, FilterValue = f.Value }).ToList());
            // Each file's download path is the fixed prefix followed by its id, e.g. id 42 ends
            // the path in 42.
            Files.AddRange(budgetFormModel.Files.Select(f => new BudgetFormAssignmentFileViewModel(f.Id, f.Name, f.AssignmentId, "/Budget/DownloadAssignmentFile/" + f.Id.ToString())));
            // Only the first owner is used; with no owners, OwnerId is 0 and OwnerName is the
            // unassigned caption.
            OwnerId = budgetFormModel.Owners.FirstOrDefault()?.Id ?? 0;
            OwnerName = budgetFormModel.Owners.FirstOrDefault()?.Name ?? StringResources.UnassignedCaption;
            BudgetId = budgetFormModel.BudgetId;
            BudgetName = budgetFormModel.BudgetName;
            EntryType = budgetFormModel.EntryType;
            CompletionType = budgetFormModel.CompletionType;
            EntryTypeCaption = budgetFormModel.EntryType.ToCaptionString();
            LastAutoSave = budgetFormModel.LastAutoSave;
            // Must run after the owner, approver and contributor ids and names above are set,
            // because it compares those ids and builds captions from those names.
            LoadAssignmentUsers();
            NodeId = budgetFormModel.NodeId;
            HasUnreadComments = budgetFormModel.HasUnreadComments;
            IsExcelEntryRequired = budgetFormModel.IsExcelEntryRequired;
        }
        public long Id { get; set; }
        public long FormId { get; set; }
        public string FormName { get; private set; }
        public long ContributorId { get; set; }
        public string ContributorName { get; set; }
        public long ApproverId { get; set; }
        public string ApproverName { get; set; }
        public string Name { get; set; }
        public string Instructions { get; set; }

        /// <summary>
        /// DateTime.MinValue, the value when never set, makes the getter fall back to today's date.
        /// </summary>
        private DateTime myDeadlineDay;

        public DateTime DeadlineDay {
            get { return myDeadlineDay != DateTime.MinValue ? myDeadlineDay : DateTime.Today; }
            set { myDeadlineDay = value; }
        }

        public DateTime DeadlineTime { get; set; }
        public DateTime? LastSubmission { get; set; }
        public DateTime LastAutoSave { get; }
        public decimal BudgetingAmount { get; set; }

        public decimal RemainingBudgetingAmount { get; set; }
        public BudgetAssignmentStatus Status { get; set; }
        public string StatusCaption { get; private set; }
        public BudgetFormViewModel Form { get; set; }

        /// <summary>
        /// This list and the three below are created on first read and have no setter, so the
        /// constructor and callers add to the returned instance.
        /// </summary>
        private List<FormFilter> myFormFilters;

        public List<FormFilter> FormFilters {
            get { return myFormFilters ?? (myFormFilters = new List<FormFilter>()); }
        }

        private List<BudgetFormAssignmentFileViewModel> myFiles;

        public List<BudgetFormAssignmentFileViewModel> Files {
            get { return myFiles ?? (myFiles = new List<BudgetFormAssignmentFileViewModel>()); }
        }

        public long OwnerId { get; set; }
        public string OwnerName { get; set; }
        public long BudgetId { get; set; }
        public string BudgetName { get; set; }

        private List<IdentityViewModel> myApprovers;

        public List<IdentityViewModel> Approvers {
            get { return myApprovers ?? (myApprovers = new List<IdentityViewModel>()); }
        }

        private List<IdentityViewModel> myContributors;

        public List<IdentityViewModel> Contributors {
            get { return myContributors ?? (myContributors = new List<IdentityViewModel>()); }
        }

        private List<AssignmentUser> myAssignmentUsers;
        public List<AssignmentUser> AssignmentUsers {
            get { return myAssignmentUsers ?? (myAssignmentUsers = new List<AssignmentUser>()); }
        }

        public EntryType EntryType { get; set; }
        public CompletionType CompletionType { get; set; }
        public string EntryTypeCaption { get; private set; }
        public long? NodeId { get; set; }
        public bool HasUnreadComments { get; set; }

        public bool IsExcelEntryRequired { get; set; }

        /// <summary>
        /// Adds at most three entries, in the order contributor, approver, owner, and merges roles
        /// where ids match. Example: owner 5, approver 7, contributor 7 gives no contributor entry,
        /// an approver entry captioned approver/contributor plus the name, and an owner-only entry.
        /// If all three ids are equal, only the owner entry remains, captioned
        /// owner/approver/contributor.
        /// </summary>
        private void LoadAssignmentUsers() {
            var isOwnerApprover = OwnerId == ApproverId;
            var isOwnerContributor = OwnerId == ContributorId;
            var isApproverContributor = ApproverId == ContributorId;

            // The contributor gets its own entry only when it is neither the owner nor the
            // approver; otherwise its role goes into that person's caption.
            if (!isOwnerContributor && !isApproverContributor) {
                AssignmentUsers.Add(new AssignmentUser {
                    Id = ContributorId,
                    UserInitials = ContributorName.ToInitials(),
                    UserRoleCaption = StringResources.ContributorCaption + ": " + ContributorName
                });
            }

            if (!isOwnerApprover) {
                var approverRoleCaption = new List<string> {
                    StringResources.ApproverCaption
                };
                if (isApproverContributor) {
                    approverRoleCaption.Add(StringResources.ContributorCaption);
                }
                AssignmentUsers.Add(new AssignmentUser {
                    Id = ApproverId,
                    UserInitials = ApproverName.ToInitials(),
                    UserRoleCaption = approverRoleCaption.Join("/") + ": " + ApproverName
                });
            }

            // The owner entry is added on every call, last, and lists each role the owner also
            // holds.
            var ownerRoleCaption = new List<string> {
                StringResources.OwnerCaption
            };
            if (isOwnerApprover) {
                ownerRoleCaption.Add(StringResources.ApproverCaption);
            }
            if (isOwnerContributor) {
                ownerRoleCaption.Add(StringResources.ContributorCaption);
            }
            AssignmentUsers.Add(new AssignmentUser {
                Id = OwnerId,
                UserInitials = OwnerName.ToInitials(),
                UserRoleCaption = ownerRoleCaption.Join("/") + ": " + OwnerName
            });
        }

        /// <summary>
        /// Copies back only the fields sent to the service; names, captions, files, filters and
        /// owner and budget ids are left out. Null Instructions become an empty string. The
        /// deadline is DeadlineDay's date plus DeadlineTime's time of day, e.g. that day at 14:30,
        /// converted to UTC with the client timezone offset, which may be null.
        /// </summary>
        internal BudgetFormAssignmentModel ToModel(int? clientTimezoneOffset) {
            return new BudgetFormAssignmentModel {
                Id = Id,
                FormId = FormId,
                ContributorId = ContributorId,
                ApproverId = ApproverId,
                Name = Name,
                Instructions = Instructions ?? string.Empty,
                Deadline = DateUtility.ConvertToUTC(clientTimezoneOffset, DeadlineDay.Date.Add(DeadlineTime.TimeOfDay)),
                BudgetingAmount = BudgetingAmount,
                Status = Status,
                EntryType = EntryType,
                HasUnreadComments = HasUnreadComments,
                IsExcelEntryRequired = IsExcelEntryRequired,
                NodeId = NodeId
            };
        }

        /// <summary>
        /// One display row per person: id, initials, and a caption made of the role names joined by
        /// '/', a colon and the name.
        /// </summary>
        public class AssignmentUser {
            public long Id { get; set; }
            public string UserInitials { get; set; }
            public string UserRoleCaption { get; set; }
        }

        public class FormFilter {
            public string Name { get; set; }
            public string FilterValue { get; set; }
        }

        public class Comment {
            public long Id { get; set; }
            public string UserInitials { get; set; }
            public string UserRoleCaption { get; set; }
            public string Message { get; set; }
            public string SubmittedDate { get; set; }
        }
    }
}
