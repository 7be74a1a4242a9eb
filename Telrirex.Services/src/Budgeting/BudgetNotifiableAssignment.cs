using BelviDor.Database.Entities;
using Telrirex.Services.Shared.Models.Budgeting;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services.Budgeting
{
    /// <summary>
    /// Designates a budget assignment that can have external notifications sent when certain actions occur on it.
    /// </summary>
    internal class BudgetNotifiableAssignment : INotifiable<AssignmentEmailInfo>
    {
        /// <summary>
        /// The Id of the underlying <see cref="BudgetFormAssignment"/>.
        /// </summary>
        public long Id => this.Assignment.Id;

        /// <summary>
        /// The Id of the underlying budget of the underlying <see cref="BudgetFormAssignment"/>
        /// </summary>
        public long BudgetId => this.Assignment.Form.Budget.Id;

        /// <summary>
        /// Designates the underlying <see cref="BudgetFormAssignment"/> that will have actions performed on it
        /// </summary>
        private BudgetFormAssignment Assignment { get; set; }

        /// <summary>
        /// Sets up the initial state of <see cref="Assignment"/>
        /// </summary>
        private AssignmentState InitialState { get; set; }

        /// <summary>
        /// Set of notifications that need to be sent in regards to the underlying <see cref="Assignment"/>
        /// </summary>
        private List<AssignmentEmailInfo> Notifications { get; set; }

        /// <summary>
        /// Constructor for a new <see cref="BudgetNotifiableAssignment"/> object.
        /// </summary>
        /// <param name="assignment">The underlying <see cref="BudgetFormAssignment"/> that this <see cref="BudgetNotifiableAssignment"/> will represent.</param>
        public BudgetNotifiableAssignment(BudgetFormAssignment assignment)
        {
            if (assignment == null) throw new ArgumentNullException(nameof(assignment));
            this.Assignment = assignment;
            this.InitialState = new AssignmentState(assignment.ToModel());
            this.Notifications = new List<AssignmentEmailInfo>();
        }

        /// <summary>
        /// Updates a given assignment if necessary, and accumulates the necessary email notifications
        /// </summary>
        /// <param name="assignment">The assignment information to potentially use to update <see cref="Assignment"/></param>
        /// <param name="updatingUser">The user that is updating <see cref="Assignment"/></param>
        /// <param name="message">The message that was received along with the change to <see cref="Assignment"/></param>
        public void Update(BudgetFormAssignmentModel assignment, UserEntity updatingUser, string message)
        {
            if (assignment == null) throw new System.ArgumentNullException(nameof(assignment));
            if (updatingUser == null) throw new System.ArgumentNullException(nameof(updatingUser));

            if (updatingUser.Id == this.Assignment.Form.Budget.Owner?.Id)
            {
                // Budget Admins can update anything.
                this.UpdateAssignment(assignment);
            }
            else
            {
                // Contributors and approvers should only be able to update the status (to 'Saved')
                this.Assignment.Status = (short)assignment.Status;
            }

            // Make sure the abilities are also updated right away regardless of user, since the assignment status can change them.
            this.Assignment.BudgetNumbers.ForEach(n => n.Approved = assignment.Status == BudgetAssignmentStatus.Approved);

            var finalState = new AssignmentState(this.Assignment.ToModel());

            // Notify for certain state changes...
            // Sent back to 'Open'
            if (this.InitialState.Status == BudgetAssignmentStatus.Submitted && finalState.Status == BudgetAssignmentStatus.Saved)
            {
                this.Notifications.AddRange(AssignmentEmailManager.GetSendBackAssignmentNotifications(finalState, this.InitialState, message));
                this.Assignment.BudgetComments.Add(this.CreateComment(updatingUser, message, BudgetCommentMessageType.SendBack));
            }
            // Sent back to 'Pending'
            else if (this.InitialState.Status == BudgetAssignmentStatus.Approved && finalState.Status != BudgetAssignmentStatus.Saved && finalState.Status != BudgetAssignmentStatus.Approved)
            {
                this.Notifications.AddRange(AssignmentEmailManager.GetSendBackAssignmentApprovalNotifications(finalState, this.InitialState, message));
                this.Assignment.BudgetComments.Add(this.CreateComment(updatingUser, message, BudgetCommentMessageType.SendBack));
            }
            // Moved from Open to Pending
            // Or move to Rejected
            else if (finalState.Status == BudgetAssignmentStatus.Rejected || finalState.Status == BudgetAssignmentStatus.Saved)
            {
                this.Notifications.AddRange(AssignmentEmailManager.GetAssignmentSaveNotifications(finalState, this.InitialState));
                return; // Rejections or saves should not be doing name change notifications.
            }

            // Name changed
            if (this.InitialState.Name != finalState.Name)
            {
                this.Notifications.AddRange(AssignmentEmailManager.GetAssignmentNameChangeNotifications(finalState, this.InitialState));
            }
        }

        /// <summary>
        /// Provides notifications that the assignment represented by this <see cref="BudgetNotifiableAssignment"/> has been deleted.
        /// </summary>
        public void Delete()
        {
            this.Notifications.AddRange(AssignmentEmailManager.GetDeleteAssignmentNotifications(this.InitialState));
        }

        /// <summary>
        /// Adds a comment to an assignment
        /// </summary>
        /// <param name="user">The user that is adding the comment</param>
        /// <param name="message">The message to add</param>
        /// <returns>The final <see cref="BudgetCommentModel"/> that was added to <see cref="Assignment"/></returns>
        public BudgetCommentModel AddComment(UserEntity user, string message)
        {
            if (user == null) throw new System.ArgumentNullException(nameof(user));

            var comment = this.CreateComment(user, message);

            this.Assignment.BudgetComments.Add(comment);

            var commentModel = comment.ToModel();
            this.Notifications.AddRange(AssignmentEmailManager.GetCommentNotifications(this.InitialState, commentModel));

            return commentModel;
        }

        /// <summary>
        /// Submits the budget numbers by performing the calculations, delta creations and new number generation
        /// </summary>
        /// <param name="operation">The <see cref="Operation"/> to house any new deltas</param>
        /// <param name="submittingUser">The user that is submitting the budget numbers</param>
        /// <param name="message">The message that accompanied the submission.</param>
        public void SubmitBudgetNumbers(Operation operation, UserEntity submittingUser, string message)
        {
            if (operation == null) throw new System.ArgumentNullException(nameof(operation));
            if (submittingUser == null) throw new System.ArgumentNullException(nameof(submittingUser));

            var firstApprover = this.Assignment.Approvers.FirstOrDefault();
            var firstContributor = this.Assignment.Contributors.FirstOrDefault();
            var isApprover = firstApprover?.Id == firstContributor?.Id || firstApprover?.Id == submittingUser.Id;

            this.Assignment.Status = isApprover ? (short)BudgetAssignmentStatus.Approved : (short)BudgetAssignmentStatus.Submitted;

            // Generate additional numbers for changes first
            foreach (var stagedNumber in this.Assignment.StagingNumbers.Where(sn => !sn.Submitted))
            {
                var amount = this.Assignment.BudgetNumbers.Where(bn => bn.PeriodId == stagedNumber.PeriodId && bn.DimensionSetId == stagedNumber.DimensionSetId).Sum(bn => bn.DeltaAmount);
                var budgetNumber = this.CreateBudgetNumber(stagedNumber.Amount - amount, stagedNumber.PeriodId, stagedNumber.DimensionSetId);

                operation.BudgetNumbers.Add(budgetNumber);
                stagedNumber.Submitted = true;
            }

            // Generate 0 increment for numbers staged to delete.
            foreach (var number in this.Assignment.BudgetNumbers.Where(bn => !this.Assignment.StagingNumbers.Any(sn => sn.PeriodId == bn.PeriodId && sn.DimensionSetId == bn.DimensionSetId)).GroupBy(bn => new { bn.PeriodId, bn.DimensionSetId }))
            {
                var amount = number.Sum(bn => bn.DeltaAmount);
                if (amount != decimal.Zero)
                {
                    var newNumber = this.CreateBudgetNumber(-amount, number.Key.PeriodId, number.Key.DimensionSetId);
                    operation.BudgetNumbers.Add(newNumber);
                }
            }

            // Set all deltas (regardless of operation) to approved if assignment needs approval.
            this.Assignment.BudgetNumbers.ForEach(n => n.Approved = this.Assignment.Status == (short)BudgetAssignmentStatus.Approved);

            operation.Timestamp = DateTime.UtcNow;

            var finalState = new AssignmentState(this.Assignment.ToModel());
            this.Notifications.AddRange(AssignmentEmailManager.GetAssignmentSubmissionNotifications(finalState, this.InitialState, message));

            var messageType = isApprover ? BudgetCommentMessageType.Approval : BudgetCommentMessageType.Submission;

            this.Assignment.BudgetComments.Add(this.CreateComment(submittingUser, message, messageType));
        }

        /// <summary>
        /// Deletes references to a specific user in the underlying <see cref="BudgetFormAssignment"/>, and provides for a reassignment.
        /// </summary>
        /// <param name="userToDelete">The <see cref="UserEntity"/> to remove from the underlying <see cref="BudgetFormAssignment"/></param>
        /// <param name="assignee">The new assignee to replace the user that was deleted. May be null if not specifying a new assignee.</param>
        public void DeleteUser(UserEntity userToDelete, UserEntity assignee)
        {
            if (userToDelete == null) throw new System.ArgumentNullException(nameof(userToDelete));

            if (this.Assignment.Approvers.Contains(userToDelete))
            {
                this.Assignment.Approvers.Clear();
                if (assignee != null)
                {
                    this.Assignment.Approvers.Add(assignee);
                }
                else if (this.Assignment.Status == (short)BudgetAssignmentStatus.Submitted) // Approver was removed with no one to replace it. Set a pending submission back to Saved.
                {
                    this.Assignment.Status = (short)BudgetAssignmentStatus.Saved;
                }
            }
            if (this.Assignment.Contributors.Contains(userToDelete))
            {
                this.Assignment.Contributors.Clear();
                if (assignee != null)
                {
                    this.Assignment.Contributors.Add(assignee);
                }
            }

            var finalState = new AssignmentState(this.Assignment.ToModel());

            this.Notifications.AddRange(AssignmentEmailManager.GetAssignmentUserDeletionReassignmentNotifications(finalState, this.InitialState));
        }

        /// <summary>
        /// Retrieves the set of <see cref="AssignmentEmailInfo"/>s that represent the notifications to send due to the operations performed on this <see cref="BudgetNotifiableAssignment"/>
        /// </summary>
        /// <returns>The <see cref="IEnumerable{T}"/> of <see cref="AssignmentEmailInfo"/> objects that outline the notifications that need to be sent as a result of the operations performed in this class.</returns>
        public IEnumerable<AssignmentEmailInfo> GetNotifications() => this.Notifications;

        /// <summary>
        /// Creates a <see cref="BudgetComment"/> using the given values.
        /// </summary>
        /// <param name="user">The user that is authoring the comment.</param>
        /// <param name="message">The text of the message</param>
        /// <param name="messageType">The type of message being added.</param>
        /// <returns>The new <see cref="BudgetComment"/></returns>
        private BudgetComment CreateComment(UserEntity user, string message, BudgetCommentMessageType messageType = BudgetCommentMessageType.None)
        {
            return new BudgetComment
            {
                Message = message ?? string.Empty,
                PostedDate = DateTime.UtcNow,
                PosterName = user.FullName ?? user.Name,
                Poster = user,
                PosterId = user.Id,
                MessageType = (short)messageType,
                Assignment = this.Assignment
            };
        }

        /// <summary>
        /// Creates a <see cref="BudgetNumber"/> using the given values.
        /// </summary>
        /// <param name="amount">The amount to create the number with.</param>
        /// <param name="periodId">The <see cref="BudgetPeriod"/> Id that the number is using.</param>
        /// <param name="dimensionSetId">The <see cref="DimensionSetId"/> Id that the number is using.</param>
        /// <returns>The new <see cref="BudgetNumber"/>.</returns>
        private BudgetNumber CreateBudgetNumber(decimal amount, long periodId, long dimensionSetId)
        {
            return new BudgetNumber
            {
                DeltaAmount = amount,
                AssignmentId = this.Assignment.Id,
                PeriodId = periodId,
                DimensionSetId = dimensionSetId,
                Approved = this.Assignment.Status == (short)BudgetAssignmentStatus.Approved
            };
        }

        /// <summary>
        /// Updates the underlying assignment using all available information, except for status, which 
        /// is a bit easier to handle online or offline.
        /// </summary>
        /// <param name="assignment">The incoming assignment data to use for updating <see cref="Assignment"/></param>
        private void UpdateAssignment(BudgetFormAssignmentModel assignment)
        {
            this.Assignment.Name = assignment.Name;
            this.Assignment.BudgetingAmount = assignment.BudgetingAmount;
            this.Assignment.Deadline = assignment.Deadline;
            this.Assignment.Instructions = assignment.Instructions;
            this.Assignment.Status = (short)assignment.Status;
            this.Assignment.Form.Name = assignment.Name;
            this.Assignment.IsExcelEntryRequired = assignment.IsExcelEntryRequired;
            this.Assignment.EntryType = (short)assignment.EntryType;
            this.Assignment.NodeId = assignment.NodeId; // null if it should be cleared.  If the node has been deleted, it should also be set to null.

            var possibleUserChoices = this.Assignment.Form.Budget.Users.Union(new[] { this.Assignment.Form.Budget.Owner });

            if (assignment.ContributorId != this.Assignment.Contributors.FirstOrDefault()?.Id)
            {
                this.Assignment.Contributors.Clear();

                var newContributor = possibleUserChoices.FirstOrDefault(u => u.Id == assignment.ContributorId);
                if (newContributor != null)
                {
                    this.Assignment.Contributors.Add(newContributor);
                }
            }

            if (assignment.ApproverId != this.Assignment.Approvers.FirstOrDefault()?.Id)
            {
                this.Assignment.Approvers.Clear();

                var newApprover = possibleUserChoices.FirstOrDefault(u => u.Id == assignment.ApproverId);
                if (newApprover != null)
                {
                    this.Assignment.Approvers.Add(newApprover);
                }
            }
        }
    }
}
