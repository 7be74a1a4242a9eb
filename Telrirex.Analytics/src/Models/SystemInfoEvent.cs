/*
 * User-bound system-information event. Callers fill every property after calling the parameterless
 * constructor, which passes only EventType.SystemInfo to the base class.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Analytics.Models
{
	[DataContract]
	[Obfuscation( Exclude = true )]
	public class SystemInfoEvent : EventModelBase, IUserEvent
	{
		[DataMember]
		public string OSVersion { get; set; }

		[DataMember]
		public string JetVersion { get; set; }

		/// <summary>
		/// SystemInfo has no Engine column, but the Session entity does.
		/// </summary>
		[DataMember]
		public string Engine { get; set; }

		[DataMember]
		public string Region { get; set; }

		/// <summary>
		/// Same byte type as SystemInfo.Bitness.
		/// </summary>
		[DataMember]
		public byte Bitness { get; set; }

		[DataMember]
		public Guid UserId { get; set; }

		[DataMember]
		public string MachineId { get; set; }

		[DataMember]
		public string ExcelVersion { get; set; }

		public SystemInfoEvent() : base( EventType.SystemInfo )
		{

		}
	}
}
