/*
 * Carries a notification's sender id, recipient ids, message text and triggering event, with no
 * checks on any of them.
 */
using System.Collections.Generic;
using System.Reflection;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation( Exclude = true )]
	
	public class NotificationContext
	{
		public long From { get; set; }
        public IEnumerable<long> To { get; set; }
        public string Message { get; set; }

        public NotificationEvent NotificationEvent { get; set; }
    }
}
