/*
 * Session-bound browser-information event whose DataMember properties make up its serialized
 * shape.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Analytics.Models {

	[DataContract]
	[Obfuscation( Exclude = true ) ]
	public class BrowserInfoEvent : EventModelBase, ISessionEvent {
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public string Region { get; set; }

		[DataMember]
		public bool IsUserAdmin { get; set; }

		[DataMember]
		public Guid SessionId { get; set; }

		/// <summary>
		/// Sets every data member and fixes the event kind to BrowserInfo. DataContractSerializer
		/// skips constructors when it deserializes, so these assignments don't run on that path.
		/// </summary>
		public BrowserInfoEvent( string name, string version, string region, bool isUserAdmin, Guid sessionId ) : base( EventType.BrowserInfo ) {
			Name = name;
			Version = version;
			Region = region;
			IsUserAdmin = isUserAdmin;
			SessionId = sessionId;
		}
	}
}
