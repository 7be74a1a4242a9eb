/*
 * Session-bound window event recording the window type, a whole-number duration and whether it was
 * cancelled.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Services.Shared;

namespace Telrirex.Analytics.Models
{
	[DataContract]
	[Obfuscation( Exclude = true ) ]
	public class WindowEvent : EventModelBase, ISessionEvent
	{
		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public int OpenDuration { get; set; }

		[DataMember]
		public bool Cancelled { get; set; }

		[DataMember]
		public Guid SessionId { get; set; }

		/// <summary>
		/// The constructor doesn't set SessionId, so it stays Guid.Empty until a caller assigns it.
		/// </summary>
		public WindowEvent( string type, double duration, bool cancelled ) : base( EventType.Window )
		{
			Type = type;
			// The cast truncates toward zero, so 2.9 gives 2 and -1.5 gives -1.
			OpenDuration = (int)duration;
			Cancelled = cancelled;
		}
	}
}
