using System;

namespace Telrirex.Services.Shared.Models.Budgeting
{
	/// <summary>
	/// Draft is 0 and is the default state of a new assignment.
	/// </summary>
	public enum BudgetAssignmentStatus
	{
		Draft,
		NotStarted,
		InProgress,
		PendingApproval,
		Approved,
		Complete,
		// Names the service tier (Telrirex.Services) uses.
		Saved,
		Submitted,
		Rejected,
		Review,
		Contribute,
		DataEntry,
		New,
		Unassigned,
		Locked,
		Inactive,
		Open,
		Cancelled
	}

	public enum BudgetAssignmentRole
	{
		Approver,
		Contributor
	}

	/// <summary>
	/// None is 0 and marks a plain comment with no workflow action.
	/// </summary>
	public enum BudgetCommentMessageType
	{
		None,
		Submission,
		Approval,
		Unapproval,
		SendBack
	}

	public enum BudgetGLQueryType
	{
		Balance,
		Entries
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum BudgetLookupQueryType
	{
		Budgets,
		Accounts,
		Periods,
		Dimensions,
		DimensionValues,
		// Names the service tier (Telrirex.Services) uses.
		FormLineCodes
	}

	public enum BudgetNotificationType
	{
		AfterDeadline,
		BeforeDeadline,
		// Names the service tier (Telrirex.Services) uses.
		AssignmentIdentified,
		Reminder,
		Deadline
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum BudgetPeriodType
	{
		Monthly,
		Custom,
		// Names the service tier (Telrirex.Services) uses.
		Annual
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum BudgetType
	{
		NAV,
		GP,
		Generic,
		// Names the service tier (Telrirex.Services) uses.
		Loading,
		Manual,
		Excel
	}

	public enum CompletionType
	{
		Self,
		User,
		// Names the service tier (Telrirex.Services) uses.
		AllContributorsComplete,
		OwnerApprovalUploadOwner,
		Schedule,
		Repeat
	}

	public enum EntryType
	{
		Unspecified,
		Web,
		Excel
	}

	public enum WorkItemDetail
	{
		UsersAndGroups,
		BudgetAllocation,
		AssignmentMessage,
		Attachments,
		Reminders
	}
}
