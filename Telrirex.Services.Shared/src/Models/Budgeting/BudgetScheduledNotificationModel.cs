/*
 * Describes a scheduled budget notification on top of ScheduledEventBase. It adds the budget it
 * belongs to, the notification kind and interval, and whether and how often it repeats. TriggerId
 * joins a fixed event type with the inherited Id. Equals and GetHashCode both cover these budget
 * fields plus the inherited Id, email subject and body, and error status.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting {
	[Obfuscation( Exclude = true )]
	[DataContract( Name = "BudgetScheduledNotificationModel", Namespace = "https://budgeting.example/ServiceTier/Schemas/2015/3" )]
	class BudgetScheduledNotificationModel : ScheduledEventBase {
		/// <summary>
		/// Every argument is optional and is passed unchanged to the base constructor.
		/// </summary>
		public BudgetScheduledNotificationModel( string recurrence = null, int? recurrenceTypeId = null, DateTime? lastRunTime = null, DateTime? nextRunTime = null ) : base( recurrence, recurrenceTypeId, lastRunTime, nextRunTime ) { }

		private const string EventType = "BudgetNotification";

		[DataMember]
		public long BudgetId { get; set; }

		[DataMember]
		public BudgetNotificationType NotificationType { get; set; }

		[DataMember]
		public int NotificationTypeInterval { get; set; }

		[DataMember]
		public bool Repeat { get; set; }

		[DataMember]
		public int? RepeatFrequency { get; set; }

		/// <summary>
		/// For an Id of 42 this yields "BudgetNotification-42".
		/// </summary>
		public override string TriggerId { get { return string.Format( "{0}-{1}", EventType, Id ); } }

		/// <summary>
		/// The recurrence and run-time values handed to the base constructor are not among the
		/// members compared here.
		/// </summary>
		public override bool Equals( object obj ) {
			if( obj == null || GetType() != obj.GetType() ) return false;

			var other = ( BudgetScheduledNotificationModel )obj;


			if( Id != other.Id ) {
				return false;
			}

			if( BudgetId != other.BudgetId ) {
				return false;
			}

			if( NotificationType != other.NotificationType ) {
				return false;
			}

			if( NotificationTypeInterval != other.NotificationTypeInterval ) {
				return false;
			}

			if( Repeat != other.Repeat ) {
				return false;
			}

			if( RepeatFrequency != other.RepeatFrequency ) {
				return false;
			}

			if( !EmailBody.IsEquivalentTo( other.EmailBody ) ) {
				return false;
			}

			if( !EmailSubject.IsEquivalentTo( other.EmailSubject ) ) {
				return false;
			}

			if( ErrorStatus != other.ErrorStatus ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// A null RepeatFrequency adds 0 and any other value adds itself, so a frequency of 3 adds
		/// 3.
		/// </summary>
		public override int GetHashCode() {
			return
			Id.GetHashCode() +
			BudgetId.GetHashCode() +
			NotificationType.GetHashCode() +
			NotificationTypeInterval.GetHashCode() +
			Repeat.GetHashCode() +
			( RepeatFrequency == null ? 0 : ( int )RepeatFrequency ) +
			( EmailBody?.GetHashCode() ?? 0 ) +
			( EmailSubject?.GetHashCode() ?? 0 ) +
			ErrorStatus.GetHashCode();
		}
	}
}
