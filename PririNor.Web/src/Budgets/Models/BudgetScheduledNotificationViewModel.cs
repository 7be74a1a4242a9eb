/*
 * Holds the settings of one scheduled budget notification as a flat view model with settable
 * properties. The parameterless constructor leaves every property at its default. The other
 * constructor accepts a dynamic argument, checks at runtime that it is a
 * BudgetScheduledNotificationModel, and copies its seven values one by one.
 */
using System;
using System.Reflection;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    [Obfuscation(Exclude = true)]
    public class BudgetScheduledNotificationViewModel
    {
        public long Id { get; set; }
        public long BudgetId { get; set; }
        public BudgetNotificationType NotificationType { get; set; }
        public int NotificationTypeInterval { get; set; }
        public bool Repeat { get; set; }
        /// <summary>
        /// Nullable, so a source with no repeat frequency stays null here.
        /// </summary>
        public int? RepeatFrequency { get; set; }
        public bool IsEnabled { get; set; }

        public BudgetScheduledNotificationViewModel() { }

        /// <summary>
        /// Because the argument is dynamic, each property read below is bound at runtime, so the
        /// type check must come first.
        /// </summary>
        public BudgetScheduledNotificationViewModel(dynamic budgetScheduledNotificationModel)
        {
            if (budgetScheduledNotificationModel == null)
                throw new ArgumentNullException(nameof(budgetScheduledNotificationModel));

            // An `is` test, so subclasses of the model are also accepted; any other type throws,
            // naming both types.
            if (!(budgetScheduledNotificationModel is BudgetScheduledNotificationModel))
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(BudgetScheduledNotificationModel), budgetScheduledNotificationModel.GetType()));

            Id = budgetScheduledNotificationModel.Id;
            BudgetId = budgetScheduledNotificationModel.BudgetId;
            NotificationType = budgetScheduledNotificationModel.NotificationType;
            NotificationTypeInterval = budgetScheduledNotificationModel.NotificationTypeInterval;
            Repeat = budgetScheduledNotificationModel.Repeat;
            RepeatFrequency = budgetScheduledNotificationModel.RepeatFrequency;
            IsEnabled = budgetScheduledNotificationModel.IsEnabled;
        }
    }
}
