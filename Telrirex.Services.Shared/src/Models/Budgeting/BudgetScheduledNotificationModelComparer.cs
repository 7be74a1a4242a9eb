/*
 * Sorts notifications by type, highest first. Within one type, intervals run from small to large,
 * except for BeforeDeadline.
 */
using System.Collections.Generic;

namespace Telrirex.Services.Shared.Models.Budgeting {
	class BudgetScheduledNotificationModelComparer : IComparer<BudgetScheduledNotificationModel> {
		public int Compare( BudgetScheduledNotificationModel a, BudgetScheduledNotificationModel b ) {
			if( a.NotificationType == b.NotificationType ) {
				if( a.NotificationType == BudgetNotificationType.BeforeDeadline ) {
					// The arguments are swapped to reverse the order: intervals 7 and 3 give
					// 3.CompareTo(7) = -1, so 7 sorts first.
					return b.NotificationTypeInterval.CompareTo( a.NotificationTypeInterval );
				}

				return a.NotificationTypeInterval.CompareTo( b.NotificationTypeInterval );
			}

			return b.NotificationType.CompareTo( a.NotificationType );
		}
	}
}
