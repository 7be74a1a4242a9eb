/*
 * Email notification triggers, mostly budget assignment events. None is 0 and therefore the
 * default value; SchedulingChanged is 12.
 */
namespace Telrirex.Services.Shared.Models.Email
{
	public enum NotificationEvent
	{
		None,
		BudgetAssignmentSubmission,
		BudgetAssignmentApproval,
		BudgetAssignmentRejection,
		BudgetAssignmentApprovalRejection,
		BudgetAssignmentNameChange,
		BudgetAssignmentSend,
		BudgetAssignmentDeletion,
		BudgetAssignmentChange,
		BudgetAssignmentUserRemoval,
		BudgetAssignmentComment,
		BudgetOwnerChange,

		// Names the web app (PririNor.Web) uses.
		SchedulingChanged
	}
}
