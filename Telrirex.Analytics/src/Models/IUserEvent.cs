/*
 * Internal contract for events that carry a user id. SystemInfoEvent implements it.
 */
using System;

namespace Telrirex.Analytics.Models
{
	interface IUserEvent
	{
		Guid UserId { get; set; }
	}
}
