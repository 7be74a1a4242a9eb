/*
 * Decides whether two notifications stand for the same event. It compares budget, type, interval,
 * enabled flag and repeat settings, and ignores Id, email text and error status. As an
 * IEqualityComparer it lets collections treat such duplicates as one.
 */
using System.Collections.Generic;

namespace Telrirex.Services.Shared.Models.Budgeting {
	class BudgetScheduledNotificationModelEventComparer : IEqualityComparer<BudgetScheduledNotificationModel> {
		public bool Equals( BudgetScheduledNotificationModel a, BudgetScheduledNotificationModel b ) {
			// Catches the same instance and two nulls before the null check below.
			if( a == b ) {
				return true;
			}

			if( a is null || b is null ) {
				return false;
			}

			if( a.BudgetId != b.BudgetId ) {
				return false;
			}

			if( a.NotificationType != b.NotificationType ) {
				return false;
			}

			if( a.NotificationTypeInterval != b.NotificationTypeInterval ) {
				return false;
			}

			if( a.IsEnabled != b.IsEnabled ) {
				return false;
			}

			if( a.Repeat != b.Repeat ) {
				return false;
			}

			if( a.RepeatFrequency != b.RepeatFrequency ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Hashes a subset of the fields that Equals compares, leaving out Repeat. Items this
		/// comparer calls equal therefore always get the same hash. A null model hashes to 0.
		/// </summary>
		public int GetHashCode( BudgetScheduledNotificationModel notificationModel ) {
			if( notificationModel != null ) {
				return
				notificationModel.BudgetId.GetHashCode() +
				notificationModel.NotificationType.GetHashCode() +
				notificationModel.NotificationTypeInterval.GetHashCode() +
				notificationModel.IsEnabled.GetHashCode() +
				(notificationModel.RepeatFrequency == null ? 0 : (int)notificationModel.RepeatFrequency);
			}

			return 0;
		}
	}
}
