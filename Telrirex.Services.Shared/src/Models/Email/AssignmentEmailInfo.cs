/*
 * E-mail payload about a budget assignment. It adds budget and assignment names, instructions, the
 * current and previous assignment states and the triggering event to the sender id, recipient ids,
 * subject and message held by EmailInfo.
 */
using System;
using System.Reflection;

using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;

using BudgetAssignmentStatus = Telrirex.Services.Shared.Models.Budgeting.BudgetAssignmentStatus;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation( Exclude = true )]
	internal class AssignmentEmailInfo : EmailInfo
	{
		#region Properties

        public string ButtonCaption { get; set; }
		public string BudgetName { get; set; }
		public string AssignmentName { get; set; }
		public Comment Instructions { get; set; }
		public AssignmentState CurrentState { get; set; }
		public AssignmentState PreviousState { get; set; }
		public NotificationEvent NotificationEvent { get; set; }

        #endregion
        #region Constructors

        public AssignmentEmailInfo()
        {
        }

        public AssignmentEmailInfo(
			long fromId, long[] to,
			string budgetName = "", string assignmentName = "",
			string subject = null, string message = null)
		{
			// Sender ids must be positive; recipients may be an empty array but not null.
			if(fromId <= 0)
			{
				throw new ArgumentOutOfRangeException(paramName: nameof(fromId));
			}

			this.From = fromId;
			this.To = to ?? throw new ArgumentNullException(paramName: nameof(to));
			this.BudgetName = budgetName;
			this.AssignmentName = assignmentName;
			this.Subject = subject;
			this.Message = message;
		}

		/// <summary>
		/// The ?. on current lets the chained constructor run with a null state. That constructor
		/// checks fromId and to first, and only afterwards does this body throw for a null current.
		/// </summary>
		public AssignmentEmailInfo(long fromId, long[] to, AssignmentState current, AssignmentState previous = null, string subject = null, string message = null) :
			this(fromId, to, current?.BudgetName, current?.Name, subject, message)
        {
			CurrentState = current ?? throw new ArgumentNullException( paramName: nameof( current ) );
			PreviousState = previous;
        }

        #endregion
    }
}
