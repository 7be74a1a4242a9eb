/*
 * Internal contract for events that carry a session id. BrowserInfoEvent and WindowEvent implement
 * it.
 */
using System;

namespace Telrirex.Analytics.Models
{
	interface ISessionEvent
	{
		Guid SessionId { get; set; }
	}
}
