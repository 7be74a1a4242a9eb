/*
 * Serializable outgoing message addressed with EmailAddress entries rather than user ids: To, Cc
 * and Bcc lists, a sender, subject, body and attachments. The lists are created on first read, and
 * the constructors copy the given recipients into them. Equals and GetHashCode use From, To,
 * Subject, Body and Attachments; Cc and Bcc take no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "MessageInfo")]
	internal class MessageInfo
	{
		#region Properties

		/// <summary>
		/// The backing fields are what gets serialized. The properties below only guarantee a
		/// non-null list, and setting one to null makes the next read create a fresh empty list.
		/// </summary>
		[DataMember]
		private List<EmailAddress> myTo;

		[DataMember]
		private List<EmailAddress> myCc;

		[DataMember]
		private List<EmailAddress> myBcc;

		public List<EmailAddress> To { get => myTo ?? ( myTo = new List<EmailAddress>( ) ); set => myTo = value; }
		public List<EmailAddress> Cc { get => myCc ?? ( myCc = new List<EmailAddress>( ) ); set => myCc = value; }
		public List<EmailAddress> Bcc { get => myBcc ?? ( myBcc = new List<EmailAddress>( ) ); set => myBcc = value; }

		[DataMember]
		public EmailAddress From { get; set; }

		[DataMember]
		public string Subject { get; set; }

		[DataMember]
		public string Body { get; set; }
        #endregion
		#region Child Properties

		[DataMember]
		private List<AttachmentInfo> myAttachments;

		public List<AttachmentInfo> Attachments => myAttachments ?? ( myAttachments = new List<AttachmentInfo>( ) );

		#endregion
		#region Constructors

		public MessageInfo(IEnumerable<EmailAddress> to, EmailAddress from, string subject, string body)
		{
			if(to == null)
			{
				throw new ArgumentNullException(paramName: nameof(to));
			}

			// The entries are copied into the list, so later changes to the caller's collection do
			// not reach this message.
			this.To.AddRange(to);

			this.From = from ?? throw new ArgumentNullException(paramName: nameof(from));
			// Null subject and body become empty strings.
			this.Subject = subject ?? string.Empty;
			this.Body = body ?? string.Empty;
		}

		public MessageInfo(IEnumerable<EmailAddress> to, IEnumerable<EmailAddress> cc, IEnumerable<EmailAddress> bcc, EmailAddress from, string subject, string body)
		{
			if(to == null)
			{
				throw new ArgumentNullException(paramName: nameof(to));
			}

			this.To.AddRange(to);
			// Cc and bcc are not null-checked here; List.AddRange throws ArgumentNullException for
			// a null collection.
			this.Cc.AddRange(cc);
			this.Bcc.AddRange(bcc);

			this.From = from ?? throw new ArgumentNullException(paramName: nameof(from));
			this.Subject = subject ?? string.Empty;
			this.Body = body ?? string.Empty;
		}

		#endregion
		#region Equality Methods

		public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			MessageInfo other = (MessageInfo)obj;

			// The sender is compared through EmailAddress.Equals, so its name is ignored and the
			// letter case of its address does not matter.
			if(!this.From.Equals(other.From))
			{
				return false;
			}

			if(this.To.Count != other.To.Count)
			{
				return false;
			}

			// Recipients must match pairwise in the same order.
			if(this.To.Where((t, i) => !t.Equals(other.To[i])).Any())
			{
				return false;
			}

			if(this.Subject != other.Subject)
			{
				return false;
			}

			if(this.Body != other.Body)
			{
				return false;
			}

			if(this.Attachments.Count != other.Attachments.Count)
			{
				return false;
			}

			// AttachmentInfo does not override Equals, so attachments match only when both lists
			// hold the same instances in the same order.
			if(this.Attachments.Where((a, i) => !a.Equals(other.Attachments[i])).Any())
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return (this.From?.GetHashCode() ?? ( Subject?.GetHashCode() ?? 0 ) + ( Body?.GetHashCode() ?? 0 )) +
					this.To.Where(email => email != null).Sum(email => email.GetHashCode()) +
					Attachments.Where(attachment => attachment != null).Sum(attachment => attachment.GetHashCode());
		}

		#endregion
	}
}
