/*
 * Converts a budget comment from the service into a display model holding a role caption, the
 * poster's initials, the message, posting date and message type. The constructor accepts any
 * object and copies fields only when it is a BudgetCommentModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Budgets.Models
{
    [Obfuscation(Exclude = true)]
    public class BudgetCommentViewModel
    {
        public string UserRoleCaption { get; set; }
        public string UserInitials { get; set; }
        public string Message { get; set; }
        public DateTime PostedDate { get; set; }
        public BudgetCommentMessageType MessageType { get; set; }

        public BudgetCommentViewModel() {}

        /// <summary>
        /// Null input throws ArgumentNullException; an object of any other type throws
        /// ArgumentException naming both the expected and the received type.
        /// </summary>
        public BudgetCommentViewModel(dynamic commentModel)
        {
            if (commentModel == null)
            {
                throw new ArgumentNullException("commentModel");
            }
            var castComment = commentModel as BudgetCommentModel;
            if (castComment == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(BudgetCommentModel), commentModel.GetType()));
            }
            UserRoleCaption = GetUserRoleCaption(castComment);
            UserInitials = castComment.Poster.ToInitials();
            Message = castComment.Message;
            PostedDate = castComment.PostedDate;
            MessageType = castComment.MessageType;
        }

        private string GetUserRoleCaption(BudgetCommentModel comment)
        {
            var roles = new List<string>();
            if (comment.PosterIsOwner) roles.Add(StringResources.OwnerCaption);
            if (comment.PosterIsApprover) roles.Add(StringResources.ApproverCaption);
            if (comment.PosterIsContributor) roles.Add(StringResources.ContributorCaption);
            // Roles are joined in the fixed order owner, approver, contributor: with owner and
            // contributor captions O and C and poster P the result is "O/C: P"; with no role flags
            // it is just the poster.
            return roles.Count > 0 ? string.Join("/", roles) + ": " + comment.Poster : comment.Poster;
        }
    }
}
