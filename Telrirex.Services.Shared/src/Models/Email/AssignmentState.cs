/*
 * Snapshot of a budget form assignment used to fill assignment e-mails. The constructor copies
 * ids, names, status, deadline, amount, files and instructions from a BudgetFormAssignmentModel
 * and wraps the contributor, approver and owner identities in AssignmentUser objects. The derived
 * id and name properties then read from those wrapped users.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using System;

using BudgetAssignmentStatus = Telrirex.Services.Shared.Models.Budgeting.BudgetAssignmentStatus;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation( Exclude = true )]
	internal class AssignmentState
    {
        #region Properties

        public long Id { get; set; }
        public string Name { get; set; }
        
        public AssignmentUser Contributor { get; set; }
        public IEnumerable<AssignmentUser> Approvers { get; set; }
        public IEnumerable<AssignmentUser> Owners { get; set; }
        public BudgetAssignmentStatus Status { get; set; }
        public CompletionType CompletionType { get; set; }
        public DateTime DeadlineDay { get; set; }
        public DateTime DeadlineTime { get; set; }
        public decimal BudgetingAmount { get; set; }
        public string BudgetName { get; set; }
        public string Instructions { get; set; }

        public IEnumerable<BudgetFormAssignmentFileModel> Files { get; set; }

        /// <summary>
        /// One user per role, as the service tier's e-mails name them: the contributor, the first
        /// approver and the first owner; -1 and an empty name when nobody holds the role.
        /// </summary>
        public long ContributorId => Contributor?.Id ?? -1;
        public string ContributorName => Contributor?.Name ?? string.Empty;
        public long ApproverId => Approvers?.FirstOrDefault()?.Id ?? -1;
        public string ApproverName => Approvers?.FirstOrDefault()?.Name ?? string.Empty;
        public long OwnerId => Owners?.FirstOrDefault()?.Id ?? -1;
        public string OwnerName => Owners?.FirstOrDefault()?.Name ?? string.Empty;

        #endregion
        #region Constructors

        public AssignmentState()
        {
        }

        public AssignmentState(BudgetFormAssignmentModel assignment)
        {
            if(assignment == null)
            {
                throw new ArgumentNullException( paramName: nameof( assignment ) );
            }

            Id = assignment.Id;
            Name = assignment.Name;
            
            Contributor = assignment.Contributor == null ? null : new AssignmentUser( assignment.Contributor );
            // Select is deferred, so no AssignmentUser is built here: each enumeration, including
            // every ApproverId, ApproverName, OwnerId or OwnerName read, creates new ones from the
            // collections as they stand at that time. A null collection throws
            // ArgumentNullException at this point.
            Approvers = assignment.Approvers.Select(a => new AssignmentUser( a ));
            Owners = assignment.Owners.Select(o => new AssignmentUser( o ));
            Status = assignment.Status;
            // Both properties get the same value, the result of
            // DateUtility.ToNextHalfHourIncrement for the deadline;
            // Localizer.ConvertToString(date, time) joins the date part of one with the time of
            // day of the other.
            DeadlineDay = DeadlineTime = DateUtility.ToNextHalfHourIncrement(assignment.Deadline);
            BudgetingAmount = assignment.BudgetingAmount;

            Files = assignment.Files;
            CompletionType = assignment.CompletionType;
            BudgetName = assignment.BudgetName;
            Instructions = assignment.Instructions;
        }

        #endregion
    }

    /// <summary>
    /// Id and display name of one identity, with Name taken from FullName unless that is null or
    /// empty, in which case Identity.Name is used.
    /// </summary>
    public class AssignmentUser
    {
        public long Id { get; private set; }
        public string Name { get; private set; }

        public AssignmentUser( Identity identity )
        {
            Id = identity.Id.Value;
            Name = !string.IsNullOrEmpty( identity.FullName ) ? identity.FullName : identity.Name;
        }
    }
}
