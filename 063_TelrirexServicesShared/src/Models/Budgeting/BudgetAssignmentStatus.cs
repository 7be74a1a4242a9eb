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
		Complete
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
		DimensionValues
	}

	public enum BudgetNotificationType
	{
		AfterDeadline,
		BeforeDeadline
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum BudgetPeriodType
	{
		Monthly,
		Custom
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum BudgetType
	{
		NAV,
		GP,
		Generic
	}

	public enum CompletionType
	{
		Self,
		User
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
