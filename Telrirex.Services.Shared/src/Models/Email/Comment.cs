/*
 * Plain holder for a comment's text, its author as a display string and an optional date;
 * EmailInfo keeps a list of these and AssignmentEmailInfo uses one for instructions.
 */
using System;
using System.Reflection;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	internal class Comment
	{
        #region Properties

		public string Message { get; set; }
		public string From { get; set; }
		public DateTime? Date { get; set; }

        #endregion
		#region Constructors

		public Comment(string message, string from, DateTime? date = null)
		{
			this.Message = message;
			this.From = from;
			this.Date = date;
		}

		#endregion
	}
}
