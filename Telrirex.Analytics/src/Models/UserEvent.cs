/*
 * User event carrying byte license-type and status codes, the same two fields that UserStaging
 * holds.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Analytics.Models
{
	[DataContract]
	[Obfuscation( Exclude = true )]
	public class UserEvent : EventModelBase {

		[DataMember]
		public byte LicenseType { get; set; }

		[DataMember]
		public byte Status { get; set; }

		/// <summary>
		/// The Guid goes to EventModelBase together with EventType.User. This class has no UserId
		/// property of its own.
		/// </summary>
		public UserEvent( Guid id, byte licenseType, byte userStatus ) : base( id, EventType.User ) {
			LicenseType = licenseType;
			Status = userStatus;
		}
	}
}
