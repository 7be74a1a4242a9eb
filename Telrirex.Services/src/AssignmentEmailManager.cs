/*
 * Decides which budget assignment emails to send and builds them as AssignmentEmailInfo lists,
 * covering comments, saves, renames, deletion, submission, send-back and approval. Most methods
 * compare a current AssignmentState with a previous one and choose recipients among the approver,
 * contributor and owner ids. An id is skipped when it is not positive or when a role check such as
 * IsApproverOwner() holds. Each recipient gets one AssignmentEmailInfo whose text is formatted
 * from StringResources. GetAssignmentSaveNotifications is the hub for edits: it either sends the
 * first assignment mails or combines role-change mails with summary mails. No state is kept
 * between calls, and each method returns a new list.
 */
namespace Telrirex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Telrirex.Services.Shared.Models.Budgeting;
    using Telrirex.Services.Shared.Models.Email;
    using GartaDex.Resources;

    /// <summary>
    /// Stateless collection of notification builders. The public methods throw
    /// ArgumentNullException for a null required state, return an empty list rather than null when
    /// nobody qualifies, and leave the sending of the returned emails to the caller.
    /// </summary>
    internal static class AssignmentEmailManager
    {
        /// <summary>
        /// Mails the approver and the contributor about a new comment, skipping whichever role the
        /// poster holds so nobody is mailed about their own comment. Example: approver 5 and
        /// contributor 5 with a poster in neither role gives the list [5, 5], which Distinct
        /// reduces to one email.
        /// </summary>
        public static List<AssignmentEmailInfo> GetCommentNotifications(AssignmentState assignment, BudgetCommentModel comment)
        {
            if (assignment == null)
            {
                throw new ArgumentNullException(nameof(assignment));
            }

            if (comment == null)
            {
                throw new ArgumentNullException(nameof(comment));
            }

            // No comment mail goes out before the assignment has been sent, so the check runs
            // before any string formatting.
            if (assignment.Status == BudgetAssignmentStatus.NotStarted)
            {
                return new List<AssignmentEmailInfo>();
            }

            var subject = string.Format(StringResources.BudgetAssignmentCommentAddedMessage, comment.Poster, assignment.Name);
            var message = string.Format(StringResources.BudgetAssignmentCommentAddedMessage, comment.Poster, assignment.Name);
            var buttonCaption = StringResources.ViewAssignmentCaption;

            List<long> emailToReceive = new List<long>();
            // A single Comment instance is created here and later attached to every notification
            // built below.
            var commentMessage = new Comment(comment.Message, comment.Poster, comment.PostedDate);
            // The PosterIsApprover and PosterIsContributor flags on the comment model decide
            // exclusion; the ids themselves are not compared to the poster id.
            if (!comment.PosterIsApprover)
            {
                if (assignment.ApproverId > 0)
                {
                    emailToReceive.Add(assignment.ApproverId);
                }
            }

            if (!comment.PosterIsContributor)
            {
                if (assignment.ContributorId > 0)
                {
                    emailToReceive.Add(assignment.ContributorId);
                }
            }

            // Builds one email per distinct recipient, with the poster as sender. ToList
            // materialises the objects so that the ForEach on the next step changes the same
            // instances that are returned.
            var notifications = emailToReceive
                .Distinct()
                .Select(to =>
                        new AssignmentEmailInfo(comment.PosterId.Value, new[] { to }, assignment, null, subject, message)
                            { ButtonCaption = buttonCaption, NotificationEvent = NotificationEvent.BudgetAssignmentComment })
                .ToList();
            
            notifications.ForEach(n => n.Comments.Add(commentMessage));

            return notifications;
        }

        /// <summary>
        /// Picks the emails for a saved assignment. A NotStarted to InProgress transition counts as
        /// the first send and mails each non-owner role. Any other save where the current status is
        /// not NotStarted yields role-change mails followed by summary mails. A save that leaves
        /// the status at NotStarted yields an empty list.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentSaveNotifications(AssignmentState current, AssignmentState previous)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            // Only this exact transition is treated as a first send. A move out of NotStarted to
            // any other status falls into the else branch instead.
            if (previous.Status == BudgetAssignmentStatus.NotStarted && current.Status == BudgetAssignmentStatus.InProgress)
            {
                // The first-send call omits previous, so these notifications carry a null previous
                // state.
                notifications.AddRange(GetAssignmentSendNotifications(current));
            }
            else if (current.Status != BudgetAssignmentStatus.NotStarted)
            {
                // Role-change mails come first. The summary method skips any role whose holder
                // moved, so a newly assigned user gets only the send mail and not a summary as
                // well.
                notifications.AddRange(GetAssignmentUserAdditionsRemovalsNotifications(current, previous));
                notifications.AddRange(GetAssignmentUserSummaryNotifications(current, previous));
            }

            return notifications;
        }

        /// <summary>
        /// Mails the approver and contributor, other than the owner, when a Schedule-type
        /// assignment is renamed while InProgress, PendingApproval or Rejected. Other completion
        /// types and statuses produce no mail. The names are compared with string.Equals, which is
        /// ordinal, so a change in case alone counts as a rename.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentNameChangeNotifications(AssignmentState current,
            AssignmentState previous)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var emailToReceive = new List<long>();
            var notifications = new List<AssignmentEmailInfo>();
            bool isNewOrInProgressStatus = current.Status == BudgetAssignmentStatus.InProgress ||
                                           current.Status == BudgetAssignmentStatus.PendingApproval ||
                                           current.Status == BudgetAssignmentStatus.Rejected;

            if (current.CompletionType == CompletionType.Schedule && isNewOrInProgressStatus && !previous.Name.Equals(current.Name))
            {
                if (!current.IsApproverOwner())
                {
                    if (current.ApproverId > 0)
                    {
                        emailToReceive.Add(current.ApproverId);
                    }
                }

                if (!current.IsContributorOwner())
                {
                    if (current.ContributorId > 0)
                    {
                        emailToReceive.Add(current.ContributorId);
                    }
                }
            }

            // String formatting happens only when there is a recipient. Otherwise the empty list
            // created above is returned.
            if (emailToReceive.Any())
            {
                // The subject uses the old name so recipients can recognise the assignment they
                // knew. The message carries both the old and the new name.
                var subject = string.Format(StringResources.ChangeAssignmentNameEmailSubjectV1, previous.Name);
                var message = string.Format(StringResources.ChangeAssignmentNameEmailMessageV2, previous.Name, current.Name);

                notifications = emailToReceive
                    .Distinct()
                    .Select(to =>
                            new AssignmentEmailInfo(current.OwnerId, new[] { to }, current, previous, subject, message)
                            { ButtonCaption = StringResources.ViewAssignmentClick, NotificationEvent = NotificationEvent.BudgetAssignmentNameChange })
                    .ToList();
            }

            return notifications;
        }

        /// <summary>
        /// Sends removal mails to the approver and the contributor when an assignment is deleted,
        /// but only after it has left NotStarted and only when its CompletionType is not Repeat.
        /// There is no Distinct here: approver 7 and contributor 7, neither the owner, yields two
        /// mails, one worded for each role.
        /// </summary>
        public static List<AssignmentEmailInfo> GetDeleteAssignmentNotifications(AssignmentState current)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (current.Status != BudgetAssignmentStatus.NotStarted && current.CompletionType != CompletionType.Repeat)
            {
                if (!current.IsApproverOwner())
                {
                    if (current.ApproverId > 0)
                    {
                        notifications.Add(GetRemovalUserNotification(current, current.ApproverId, BudgetAssignmentRole.Approver));
                    }
                }

                if (!current.IsContributorOwner())
                {
                    if (current.ContributorId > 0)
                    {
                        notifications.Add(GetRemovalUserNotification(current, current.ContributorId, BudgetAssignmentRole.Contributor));
                    }
                }
            }

            return notifications;
        }

        /// <summary>
        /// A Complete status routes to the approval emails. Any other status mails the approver
        /// that the contributor has submitted, unless IsApproverContributor() holds.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentSubmissionNotifications(AssignmentState current, AssignmentState previous, string comment = null)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (current.Status == BudgetAssignmentStatus.Complete)
            {
                notifications.AddRange(GetAssignmentApprovalNotifications(current, previous, comment));
            }
            else
            {
                if (!current.IsApproverContributor())
                {
                    if (current.ApproverId > 0)
                    {
                        // The contributor is the sender. The constructor gets null subject and
                        // message, and both are filled in by the initializer.
                        var approvalNotification =
                        new AssignmentEmailInfo(current.ContributorId, new[] { current.ApproverId }, current, previous, null, null)
                        {
                            Message = string.Format(StringResources.BudgetAssignmentSubmissionEmailMessage, current.ContributorName),
                            Subject = string.Format(StringResources.BudgetAssignmentSubmissionEmailSubjectV1, current.ContributorName),
                            ButtonCaption = StringResources.ReviewBudgetNumbersCaption,
                            NotificationEvent = NotificationEvent.BudgetAssignmentSubmission
                        };

                        // A non-blank comment is attached under the contributor's name with a UTC
                        // timestamp taken now. Whitespace-only comments are dropped.
                        if (!string.IsNullOrWhiteSpace(comment))
                        {
                            approvalNotification.Comments.Add(new Comment(comment, current.ContributorName, DateTime.UtcNow));
                        }
                        notifications.Add(approvalNotification);
                    }
                }
            }

            return notifications;
        }

        /// <summary>
        /// Builds at most one email, from the approver to the contributor, telling them their
        /// numbers were sent back. It is skipped when IsApproverContributor() holds or when no
        /// contributor is set. The previous state is checked for null and passed into the email,
        /// but it does not affect who is mailed.
        /// </summary>
        public static List<AssignmentEmailInfo> GetSendBackAssignmentNotifications(AssignmentState current, AssignmentState previous, string comment = null)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (!current.IsApproverContributor())
            {
                if (current.ContributorId > 0)
                {
                    var assignmentNotification =
                        new AssignmentEmailInfo(current.ApproverId, new[] { current.ContributorId }, current, previous, null, null)
                        {
                            // The subject names only the approver, while the message names both
                            // the approver and the assignment.
                            Subject = string.Format(StringResources.BudgetAssignmentSendBackSubjectMessage, current.ApproverName),
                            Message = string.Format(StringResources.BudgetAssignmentSendBackEmailMessage, current.ApproverName, current.Name),
                            ButtonCaption = StringResources.UpdateBudgetNumbersCaption,
                            NotificationEvent = NotificationEvent.BudgetAssignmentRejection
                        };
                    if (!string.IsNullOrWhiteSpace(comment))
                    {
                        assignmentNotification.Comments.Add(new Comment(comment, current.ApproverName, DateTime.UtcNow));
                    }
                    
                    notifications.Add(assignmentNotification);
                }
            }

            return notifications;
        }

        /// <summary>
        /// Sends the owner's send-back of an approval to the approver and the contributor, skipping
        /// either one that the owner check matches. Distinct merges a user who holds both roles
        /// into one email.
        /// </summary>
        public static List<AssignmentEmailInfo> GetSendBackAssignmentApprovalNotifications(AssignmentState current, AssignmentState previous, string comment = null)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            var emailToReceive = new List<long>();

            if (!current.IsApproverOwner())
            {
                if (current.ApproverId > 0)
                {
                    emailToReceive.Add(current.ApproverId);
                }
            }

            if (!current.IsContributorOwner())
            {
                if (current.ContributorId > 0)
                {
                    emailToReceive.Add(current.ContributorId);
                }
            }

            if (emailToReceive.Any())
            {
                var subject = string.Format(StringResources.BudgetAssignmentSendBackApprovalSubjectMessage, current.OwnerName, current.Name);
                var message = string.Format(StringResources.BudgetAssignmentSendBackApprovalEmailMessageV1, current.OwnerName, current.Name);
                // commentMessage stays null for a null or blank comment, and the emails then carry
                // no comment. When it is set, the same instance is shared by every email.
                Comment commentMessage = null;
                if (!string.IsNullOrWhiteSpace(comment))
                {
                    commentMessage = new Comment(comment, current.OwnerName, DateTime.UtcNow);
                }
                // The lazy Select is enumerated once by AddRange, so each email is created exactly
                // once.
                notifications.AddRange(emailToReceive
                    .Distinct()
                    .Select(toId =>
                    {
                        var assignmentNotification = new AssignmentEmailInfo(current.OwnerId, new[] { toId }, current, previous, subject, message)
                        {
                            ButtonCaption = StringResources.ViewAssignmentCaption,
                            NotificationEvent = NotificationEvent.BudgetAssignmentApprovalRejection
                        };
                        if (commentMessage != null)
                        {
                            assignmentNotification.Comments.Add(commentMessage);
                        }

                        return assignmentNotification;
                    }));
            }

            return notifications;
        }

        /// <summary>
        /// Compares role holders across the two states and sends removal and send emails for roles
        /// whose holder changed. A role counts as moved only if it was filled before, meaning the
        /// previous id is positive. Example: previous approver 0 and current approver 9 is not a
        /// move, so no send mail comes from here, and the summary method then includes user 9
        /// instead.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentUserAdditionsRemovalsNotifications(AssignmentState current, AssignmentState previous)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            var isApproverMoved = previous.ApproverId > 0 && current.ApproverId != previous.ApproverId;
            var isContributorMoved = previous.ContributorId > 0 && previous.ContributorId != current.ContributorId;

            // These first two checks ask whether the previous role holders still hold either role
            // in the current state. They are used to avoid sending a removal mail to someone who
            // only switched roles.
            var isApproverWorkItem = IsUserAssignedToWorkItem(current, previous.ApproverId);
            var isContributorWorkItem = IsUserAssignedToWorkItem(current, previous.ContributorId);

            // These two checks ask whether the new role holders already held either role in the
            // previous state. They are used to avoid sending a send mail to someone who was
            // already on the assignment.
            var isApproverOldWorkItem = IsUserAssignedToWorkItem(previous, current.ApproverId);
            var isContributorOldWorkItem = IsUserAssignedToWorkItem(previous, current.ContributorId);

            // Assignment user id changes
            if (isApproverMoved)
            {
                // Do nothing if user is the assignment owner
                // Only remove if user is not in the new assignment settings, so users that are in both assignments are not removed accidentally
                if (!previous.IsApproverOwner() && !isApproverWorkItem && previous.ApproverId > 0)
                {
                    // The removal email is built from the previous state because that is the
                    // assignment the user is being taken off.
                    notifications.Add(GetRemovalUserNotification(previous, previous.ApproverId, BudgetAssignmentRole.Approver));
                }

                // Only send if user was not part of the previous assignment OR the other role was changed too
                if (!current.IsApproverOwner() && (!isApproverOldWorkItem || isContributorMoved) && current.ApproverId > 0)
                {
                    // Example of a role swap: previous approver 3 and contributor 4, current
                    // approver 4 and contributor 3. Both roles are moved. User 3 is still on the
                    // current state, so no removal is sent. User 4 was on the previous state, but
                    // the contributor also moved, so 4 gets a send mail as approver, and 3
                    // likewise gets one as contributor.
                    notifications.Add(GetSendUserNotification(current, previous, current.ApproverId, BudgetAssignmentRole.Approver));
                }
            }

            // Assignment contributor id changes
            if (isContributorMoved)
            {
                // Do nothing if user is the assignment owner
                // Only remove if user is not in the new assignment settings, so users that are in both assignments are not removed accidentally
                if (!previous.IsContributorOwner() && !isContributorWorkItem && previous.ContributorId > 0)
                {
                    notifications.Add(GetRemovalUserNotification(previous, previous.ContributorId, BudgetAssignmentRole.Contributor));
                }

                // Only send if user was not part of the previous assignment OR the other role was changed too
                if (!current.IsContributorOwner() && (!isContributorOldWorkItem || isApproverMoved) && current.ContributorId > 0)
                {
                    // Same rules as the approver branch, with the roles reversed.
                    notifications.Add(GetSendUserNotification(current, previous, current.ContributorId, BudgetAssignmentRole.Contributor));
                }
            }

            return notifications;
        }

        /// <summary>
        /// Sends an assignment email to the approver and to the contributor, skipping either one
        /// that the owner check matches. There is no Distinct, so a user holding both roles
        /// receives two emails, each naming its own role.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentSendNotifications(AssignmentState current, AssignmentState previous = null)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (!current.IsApproverOwner())
            {
                if (current.ApproverId > 0)
                {
                    notifications.Add(GetSendUserNotification(current, previous, current.ApproverId, BudgetAssignmentRole.Approver));
                }
            }

            if (!current.IsContributorOwner())
            {
                if (current.ContributorId > 0)
                {
                    notifications.Add(GetSendUserNotification(current, previous, current.ContributorId, BudgetAssignmentRole.Contributor));
                }
            }

            return notifications;
        }

        /// <summary>
        /// Sends a summary of changes only while the status is InProgress or Rejected;
        /// PendingApproval and other statuses get none. Roles whose holder moved are excluded, and
        /// the owner is excluded. Distinct merges a user who holds both roles.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentUserSummaryNotifications(AssignmentState current, AssignmentState previous)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (current.Status == BudgetAssignmentStatus.InProgress || current.Status == BudgetAssignmentStatus.Rejected)
            {
                // These flags match the moved flags in
                // GetAssignmentUserAdditionsRemovalsNotifications, so the two methods split
                // recipients without overlap.
                var isApprovalMoved = previous.ApproverId > 0 && current.ApproverId != previous.ApproverId;
                var isContributorMoved = previous.ContributorId > 0 && previous.ContributorId != current.ContributorId;

                var emailToReceive = new List<long>();

                // Only send if the user is NOT a new user, because they will recieve their notification with the assignment user additions
                if (!isApprovalMoved)
                {
                    if (!current.IsApproverOwner())
                    {
                        if (current.ApproverId > 0)
                        {
                            emailToReceive.Add(current.ApproverId);
                        }
                    }
                }

                // Only send if the user is NOT a new user, because they will recieve their notification with the assignment user additions
                if (!isContributorMoved)
                {
                    if (!current.IsContributorOwner())
                    {
                        if (current.ContributorId > 0)
                        {
                            emailToReceive.Add(current.ContributorId);
                        }
                    }
                }

                if (emailToReceive.Any())
                {
                    Comment instructionMessage = null;
                    var subject = string.Format(StringResources.ChangedBudgetAssignmentEmailSubject, current.Name);
                    var message = string.Format(StringResources.ChangedBudgetAssignmentEmailMessageV1, current.Name);
                    // The check uses IsNullOrEmpty, so whitespace-only instructions are still
                    // attached. The comment builders use IsNullOrWhiteSpace instead. Instructions
                    // carry the owner's name and a null date.
                    if (!string.IsNullOrEmpty(current.Instructions))
                    {
                        instructionMessage = new Comment(current.Instructions, current.OwnerName, null);
                    }

                    notifications.AddRange(emailToReceive
                        .Distinct()
                        .Select(id => new AssignmentEmailInfo(current.OwnerId, new[] { id }, current, previous, subject, message)
                            {
                                ButtonCaption = StringResources.ViewAssignmentCaption,
                                Instructions = instructionMessage,
                                NotificationEvent = NotificationEvent.BudgetAssignmentChange
                            })
                        .ToList());
                }
            }

            return notifications;
        }

        /// <summary>
        /// Skips Complete assignments and otherwise applies the normal save rules when a user is
        /// deleted or reassigned. This means a Complete assignment never mails anyone about such
        /// changes.
        /// </summary>
        public static List<AssignmentEmailInfo> GetAssignmentUserDeletionReassignmentNotifications(AssignmentState current, AssignmentState previous)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            var notifications = new List<AssignmentEmailInfo>();

            if (current.Status != BudgetAssignmentStatus.Complete)
            {
                notifications.AddRange(GetAssignmentSaveNotifications(current, previous));
            }

            return notifications;
        }

        /// <summary>
        /// The approver is the sender. The owner is mailed unless the approver is the owner. The
        /// contributor is mailed unless they are the approver or the owner. The owner's email sets
        /// no ButtonCaption, while the contributor's email links to the budget.
        /// </summary>
        private static List<AssignmentEmailInfo> GetAssignmentApprovalNotifications(AssignmentState current, AssignmentState previous, string comment = null)
        {
            var notifications = new List<AssignmentEmailInfo>();
            if (!(current.IsApproverOwner()))
            {
                if (current.OwnerId > 0)
                {
                    notifications.Add(
                        new AssignmentEmailInfo(current.ApproverId, new[] { current.OwnerId }, current, previous, null, null)
                        {
                            Subject = string.Format(StringResources.BudgetAssignmentApprovalContributorSubjectMessage, current.ApproverName, current.Name),
                            Message = string.Format(StringResources.BudgetAssignmentApprovalContributorEmailMessage, current.ApproverName, current.Name),
                            NotificationEvent = NotificationEvent.BudgetAssignmentApproval
                        });
                }
            }

            if (!(current.IsApproverContributor() || current.IsContributorOwner()))
            {
                if (current.ContributorId > 0)
                {
                    notifications.Add(
                        new AssignmentEmailInfo(current.ApproverId, new[] { current.ContributorId }, current, previous, null, null)
                        {
                            Subject = string.Format(StringResources.BudgetAssignmentApprovalOwnerSubjectMessageV1, current.ApproverName, current.Name),
                            Message =
                            string.Format(
                                StringResources.BudgetAssignmentApprovalOwnerEmailMessageV1,
                                current.ApproverName,
                                current.Name,
                                current.BudgetName),
                            ButtonCaption = StringResources.ViewYourBudgetCaption,
                            NotificationEvent = NotificationEvent.BudgetAssignmentApproval
                        });
                }
            }

            // A non-blank comment becomes one Comment instance under the approver's name, and it
            // is added to every email built above. When neither email was built, nothing is
            // attached.
            if (!string.IsNullOrWhiteSpace(comment))
            {
                var commentMessage = new Comment(comment, current.ApproverName, DateTime.UtcNow);
                notifications.ForEach(n => n.Comments.Add(commentMessage));
            }

            return notifications;
        }

        /// <summary>
        /// Builds the email that tells a user they have been given a role on the assignment, with
        /// the owner as sender and the instructions attached. It returns null for an id that is not
        /// positive, and every caller checks for a positive id before calling.
        /// </summary>
        private static AssignmentEmailInfo GetSendUserNotification(
            AssignmentState current,
            AssignmentState previous,
            long toId,
            BudgetAssignmentRole role)
        {
            AssignmentEmailInfo notification = null;

            if (toId > 0)
            {
                // The role caption is lowercased with the current culture so it reads naturally
                // inside the sentence.
                var roleString = role == BudgetAssignmentRole.Approver
                    ? StringResources.ApproverCaption.ToLower()
                    : StringResources.ContributorCaption.ToLower();
                Comment instructionMessage = null;
                if (!string.IsNullOrEmpty(current.Instructions))
                {
                    instructionMessage = new Comment(current.Instructions, current.OwnerName, null);
                }

                var subject = string.Format(StringResources.AssignBudgetAssignmentUserEmailSubject, current.OwnerName, roleString, current.Name);
                var message = string.Format(StringResources.AssignBudgetAssignmentUserEmailMessageV1, roleString, current.Name);

                notification = new AssignmentEmailInfo(
                        current.OwnerId,
                        new[] { toId },
                        current,
                        previous,
                        subject,
                        message)
                    {
                        ButtonCaption = StringResources.ViewAssignmentCaption,
                        Instructions = instructionMessage,
                        NotificationEvent = NotificationEvent.BudgetAssignmentSend
                    };
            }

            return notification;
        }

        /// <summary>
        /// Builds an email telling a user they were removed from a role. No AssignmentState object
        /// is passed to the constructor, so the budget and assignment names are copied into
        /// BudgetName and AssignmentName. This lets the email describe an assignment the user no
        /// longer belongs to.
        /// </summary>
        private static AssignmentEmailInfo GetRemovalUserNotification(
            AssignmentState assignment,
            long toId,
            BudgetAssignmentRole role)
        {
            var roleString = role == BudgetAssignmentRole.Approver
                ? StringResources.ApproverCaption.ToLower()
                : StringResources.ContributorCaption.ToLower();

            return new AssignmentEmailInfo(
                    assignment.OwnerId,
                    new[] { toId },
                    string.Empty,
                    string.Empty,
                    null,
                    null)
                {
                    Subject = string.Format(StringResources.RemoveBudgetAssignmentUserEmailSubject, assignment.OwnerName, roleString, assignment.Name),
                    Message = string.Format(StringResources.RemoveBudgetAssignmentUserEmailMessageV1, assignment.OwnerName, roleString, assignment.Name),
                    BudgetName = assignment.BudgetName,
                    AssignmentName = assignment.Name,
                    NotificationEvent = NotificationEvent.BudgetAssignmentUserRemoval
                };
        }

        /// <summary>
        /// Returns true when a positive id holds either role on the given state. An id of 0 never
        /// matches, so two empty roles are never mistaken for the same user. Example: userId 0 with
        /// contributor 0 gives false.
        /// </summary>
        private static bool IsUserAssignedToWorkItem(AssignmentState assignment, long userId)
        {
            return userId > 0 && (userId == assignment.ContributorId || userId == assignment.ApproverId);
        }
    }
}
