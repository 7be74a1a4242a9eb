/*
 * Turns a budget assignment status into a localized display caption taken from the shared string
 * resources. Only five statuses have their own caption, and every other value gets the draft
 * caption.
 */
using System.Web;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>
    /// With no access modifier this top-level class is internal, so the extension is only visible
    /// inside this assembly.
    /// </summary>
    static class BudgetAssignmentStatusExtensions
    {
        /// <summary>
        /// Converts <see cref="BudgetAssignmentStatus"/> into human-readable caption.
        /// </summary>
        /// <param name="status">Budget status.</param>
        public static string ToCaptionString(this BudgetAssignmentStatus status)
        {
            switch (status)
            {
                case BudgetAssignmentStatus.InProgress:
                    return StringResources.InProgressCaption;
                case BudgetAssignmentStatus.PendingApproval:
                    return StringResources.PendingApprovalCaption;                    
                case BudgetAssignmentStatus.Approved:
                    return StringResources.ApprovedCaption;
                case BudgetAssignmentStatus.NotStarted:
                    return StringResources.NotStartedCaption;
                case BudgetAssignmentStatus.Complete:
                    return StringResources.CompleteCaption;
                // Values without their own case, including numbers cast to the enum that match no
                // member, get the draft caption instead of an exception.
                default:
                    return StringResources.DraftCaption;
            }
        }
    }
}
