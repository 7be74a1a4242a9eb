/*
 * Carries one budget form assignment across a data contract, from the serializer's view of its
 * fields through to comparison. The serializer fills public properties and private list fields,
 * and unknown incoming members are held in ExtensionData. Equals walks every serialized member and
 * stops at the first mismatch. Reference members are null-checked before their own Equals is
 * called, and lists are checked by count and then by index. GetHashCode adds up hashes of the same
 * members, so two instances that Equals accepts produce the same sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    /// <summary>
    /// Form assignment with approvers, owners, filters and files; compared field by field, with
    /// every list compared in order.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetFormAssignmentModel", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetFormAssignmentModel : IExtensibleDataObject
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long FormId { get; set; }
        /// <summary>
        /// Compared by first rejecting the case where exactly one side is null, then by
        /// Identity.Equals.
        /// </summary>
        [DataMember]
        public Identity Contributor { get; set; }
        /// <summary>
        /// Lists are stored in private DataMember fields and exposed through lazy getters, so a
        /// list left null by the serializer reads back as empty.
        /// </summary>
        [DataMember]
        private List<Identity> myApprovers;
        /// <summary>
        /// Each getter creates and keeps an empty list on first read, so the properties never
        /// return null and Equals can take Count directly.
        /// </summary>
        public List<Identity> Approvers => myApprovers ?? (myApprovers = new List<Identity>());
        /// <summary>
        /// A DataMember on a private field with no Name takes the field name as its contract member
        /// name, so renaming the field changes what is written and read.
        /// </summary>
        [DataMember]
        private List<Identity> myGroupApprovers;
        public List<Identity> GroupApprovers => myGroupApprovers ?? (myGroupApprovers = new List<Identity>());
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Instructions { get; set; }
        [DataMember]
        public DateTime Deadline { get; set; }
        /// <summary>
        /// Nullable comparison with != treats two nulls as equal and a null against any value as
        /// unequal; the hash adds 0 for null.
        /// </summary>
        [DataMember]
        public DateTime? LastSubmission { get; set; }
        [DataMember]
        public DateTime LastAutoSave { get; set; }
        /// <summary>
        /// Decimal equality is numeric, so 1.0m and 1.00m compare equal here.
        /// </summary>
        [DataMember]
        public decimal BudgetingAmount { get; set; }
        [DataMember]
        public decimal RemainingBudgetingAmount { get; set; }
        [DataMember]
        public BudgetAssignmentStatus Status { get; set; }
        /// <summary>
        /// Each pair is compared through the struct's default equality, which checks both key and
        /// value; the strings compare case-sensitively.
        /// </summary>
        [DataMember]
        private List<KeyValuePair<string, string>> myFormFilters;
        public List<KeyValuePair<string, string>> FormFilters => myFormFilters ?? (myFormFilters = new List<KeyValuePair<string, string>>());
        /// <summary>
        /// Elements compare and hash through BudgetFormAssignmentFileModel, so file content is
        /// compared byte by byte.
        /// </summary>
        [DataMember]
        private List<BudgetFormAssignmentFileModel> myFiles;
        public List<BudgetFormAssignmentFileModel> Files => myFiles ?? (myFiles = new List<BudgetFormAssignmentFileModel>());
        [DataMember]
        private List<Identity> myOwners;
        public List<Identity> Owners => myOwners ?? (myOwners = new List<Identity>());
        [DataMember]
        public long BudgetId { get; set; }
        [DataMember]
        public string BudgetName { get; set; }
        [DataMember]
        public EntryType EntryType { get; set; }
        [DataMember]
        public CompletionType CompletionType { get; set; }
        /// <summary>
        /// A non-null Form is compared through BudgetFormModel.Equals.
        /// </summary>
        [DataMember]
        public BudgetFormModel Form { get; set; }
        /// <summary>
        /// A null NodeId hashes to 0 through Nullable's GetHashCode.
        /// </summary>
        [DataMember]
        public long? NodeId { get; set; }
        [DataMember]
        public bool HasUnreadComments { get; set; }
        [DataMember]
        public bool IsExcelEntryRequired { get; set; }
        /// <summary>
        /// These per-user flags take part in equality, so the same assignment loaded for two
        /// different users can compare unequal.
        /// </summary>
        [DataMember]
        public bool IsCurrentUserApprover { get; set; }
        [DataMember]
        public bool IsCurrentUserContributor { get; set; }
        /// <summary>
        /// The user id of the contributor and of the approver; -1 when nobody is assigned.
        /// </summary>
        [DataMember]
        public long ContributorId { get; set; }
        [DataMember]
        public long ApproverId { get; set; }

        /// <summary>
        /// Not a DataMember and not part of Equals or GetHashCode; it keeps members the serializer
        /// did not recognize so they are written back out on the next serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            // The exact type check keeps comparison symmetric: an instance of a derived type never
            // equals a plain BudgetFormAssignmentModel.
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }
            var other = (BudgetFormAssignmentModel)obj;

            if(Id != other.Id) {
                return false;
            }

            if(FormId != other.FormId) {
                return false;
            }

            if((Contributor is null) ^ (other.Contributor is null)) {
                return false;
            }
            if(Contributor != null && !Contributor.Equals(other.Contributor)) {
                return false;
            }

            // Lengths are checked first so the indexed lookup into the other list stays in range.
            if(Approvers.Count != other.Approvers.Count) {
                return false;
            }

            // Positional comparison: the same approvers in another order make the assignments
            // unequal.
            if(Approvers.Where((m, i) => !m.Equals(other.Approvers[i])).Any()) {
                return false;
            }

            if(GroupApprovers.Count != other.GroupApprovers.Count) {
                return false;
            }

            // Same count-then-index check as Approvers, so group approvers must also appear in the
            // same order.
            if(GroupApprovers.Where((m, i) => !m.Equals(other.GroupApprovers[i])).Any()) {
                return false;
            }

            // String != is ordinal and case-sensitive, and two null names count as equal.
            if(Name != other.Name) {
                return false;
            }

            if(Instructions != other.Instructions) {
                return false;
            }

            if(Deadline != other.Deadline) {
                return false;
            }

            if(LastSubmission != other.LastSubmission) {
                return false;
            }
            if(LastAutoSave != other.LastAutoSave) {
                return false;
            }

            if(BudgetingAmount != other.BudgetingAmount) {
                return false;
            }

            if(RemainingBudgetingAmount != other.RemainingBudgetingAmount) {
                return false;
            }

            if(Status != other.Status) {
                return false;
            }

            if(FormFilters.Count != other.FormFilters.Count) {
                return false;
            }

            // With filters [("a","1"),("b","2")] on one side and [("b","2"),("a","1")] on the
            // other, index 0 differs and the assignments are unequal.
            if(FormFilters.Where((m, i) => !m.Equals(other.FormFilters[i])).Any()) {
                return false;
            }

            if(Files.Count != other.Files.Count) {
                return false;
            }

            if(Files.Where((m, i) => !m.Equals(other.Files[i])).Any()) {
                return false;
            }

            // Owners follow the same count-then-index rule as the other lists.
            if(Owners.Count != other.Owners.Count) {
                return false;
            }

            if(Owners.Where((m, i) => !m.Equals(other.Owners[i])).Any()) {
                return false;
            }

            if(BudgetId != other.BudgetId) {
                return false;
            }

            if(BudgetName != other.BudgetName) {
                return false;
            }

            if(EntryType != other.EntryType) {
                return false;
            }

            if(CompletionType != other.CompletionType) {
                return false;
            }

            // A null Form equals only another null Form.
            if((Form is null) ^ (other.Form is null)) {
                return false;
            }
            if(Form != null && !Form.Equals(other.Form)) {
                return false;
            }

            if(NodeId != other.NodeId) {
                return false;
            }

            if(HasUnreadComments != other.HasUnreadComments) {
                return false;
            }

            if(IsExcelEntryRequired != other.IsExcelEntryRequired) {
                return false;
            }

            if(IsCurrentUserApprover != other.IsCurrentUserApprover) {
                return false;
            }
            if(IsCurrentUserContributor != other.IsCurrentUserContributor) {
                return false;
            }

            // Both ids are checked in one step; a mismatch in either one makes the assignments
            // unequal.
            if(ContributorId != other.ContributorId || ApproverId != other.ApproverId) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// All parts are added, including per-list sums, so the list contribution does not depend
        /// on element order, even though Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            // The list sums are wrapped in unchecked so they wrap on overflow; the outer additions
            // follow the project's overflow setting. For example, approvers hashing to 5 and 7 add
            // 12 in either order.
            return
                Id.GetHashCode() +
                FormId.GetHashCode() +
                (Contributor?.GetHashCode() ?? 0) +
                (Name?.GetHashCode() ?? 0) +
                (Instructions?.GetHashCode() ?? 0) +
                Deadline.GetHashCode() +
                (LastSubmission?.GetHashCode() ?? 0) +
                LastAutoSave.GetHashCode() +
                BudgetingAmount.GetHashCode() +
                RemainingBudgetingAmount.GetHashCode() +
                Status.GetHashCode() +
                EntryType.GetHashCode() +
                CompletionType.GetHashCode() +
                (Form?.GetHashCode() ?? 0) +
                BudgetId.GetHashCode() +
                (BudgetName?.GetHashCode() ?? 0) +
                NodeId.GetHashCode() +
                HasUnreadComments.GetHashCode() +
                IsExcelEntryRequired.GetHashCode() +
                IsCurrentUserContributor.GetHashCode() +
                IsCurrentUserApprover.GetHashCode() +
                ContributorId.GetHashCode() +
                ApproverId.GetHashCode() +
                Files.Aggregate(0, (sum, file) => unchecked(sum + (file != null ? file.GetHashCode() : 0))) +
                Owners.Aggregate(0, (sum, ownerId) => unchecked(sum + ownerId.GetHashCode())) +
                FormFilters.Aggregate(0, (sum, filter) => unchecked(sum + filter.GetHashCode())) +
                Approvers.Aggregate(0, (sum, approver) => unchecked(sum + (approver != null ? approver.GetHashCode() : 0))) +
                GroupApprovers.Aggregate(0, (sum, groupApprover) => unchecked(sum + (groupApprover != null ? groupApprover.GetHashCode() : 0)));
        }
    }
}
