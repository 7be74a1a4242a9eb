/*
 * Base e-mail data addressed by user ids rather than addresses: one sender id, recipient ids,
 * subject, message and a comment list created on first read.
 */
using System.Collections.Generic;
using System.Reflection;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	internal class EmailInfo
	{
        #region Properties

        public string Message { get; set; }
		public string Subject { get; set; }
        public long[] To { get; set; }
        public long From { get; set; }

        #endregion
        #region Child Properties

		private List<Comment> myComments;
		public List<Comment> Comments => myComments ?? ( myComments = new List<Comment>( ) );
		#endregion
	}
}
