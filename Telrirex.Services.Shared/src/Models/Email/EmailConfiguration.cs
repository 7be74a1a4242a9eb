/*
 * Types shaped after the Microsoft Graph sendMail request body, used when mail goes out through
 * Microsoft 365 rather than SMTP. M365EmailMessage is the root object; it holds a Message whose
 * recipient lists, sender and attachments are built from the nested types, and the
 * JsonPropertyName attributes fix the property names System.Text.Json writes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	public class EmailConfiguration
	{
		public enum EmailMethod
		{
			SMTP,
			M365
		}

		/// <summary>
		/// Inside EmailConfiguration this nested type hides the Models.Email.EmailAddress class, so
		/// an unqualified EmailAddress here means this JSON shape.
		/// </summary>
		public class EmailAddress
		{
			[JsonPropertyName("address")]
			public string Address { get; set; }
			
			[JsonPropertyName("name")]
			public string Name { get; set; }
		}

		public class Attachment
		{
			/// <summary>
			/// Graph reads the attachment kind from this property, and ContentBytes carries the
			/// file content as a Base64 string.
			/// </summary>
			[JsonPropertyName("@odata.type")]
			public string ODataType { get; set; }

			[JsonPropertyName("name")]
			public string Name { get; set; }

			[JsonPropertyName("contentType")]
			public string ContentType { get; set; }

			[JsonPropertyName("contentBytes")]
			public string ContentBytes { get; set; }
		}

		/// <summary>
		/// From, Sender and the three recipient classes share one shape, each wrapping an
		/// emailAddress object, and differ only in which Message property holds them.
		/// </summary>
		public class From
		{
			[JsonPropertyName("emailAddress")]
			public EmailAddress EmailAddress { get; set; }
		}

		public class Sender
		{
			[JsonPropertyName("emailAddress")]
			public EmailAddress EmailAddress { get; set; }
		}
		
		public class ToRecipient
		{
			[JsonPropertyName("emailAddress")]
			public EmailAddress EmailAddress { get; set; }
		}
		
		public class CcRecipient
		{
			[JsonPropertyName("emailAddress")]
			public EmailAddress EmailAddress { get; set; }
		}
		
		public class BccRecipient
		{
			[JsonPropertyName("emailAddress")]
			public EmailAddress EmailAddress { get; set; }
		}
		
		public class Body
		{
			[JsonPropertyName("contentType")]
			public string ContentType { get; set; }

			[JsonPropertyName("content")]
			public string Content { get; set; }
		}

		public class Message
		{
			[JsonPropertyName("subject")] 
			public string Subject { get; set; }
			
			[JsonPropertyName("body")]
			public Body Body { get; set; }
			
			[JsonPropertyName("toRecipients")]
			public List<ToRecipient> ToRecipients { get; set; }
			
			[JsonPropertyName("ccRecipients")]
			public List<CcRecipient> CcRecipients { get; set; }
			
			[JsonPropertyName("bccRecipients")]
			public List<BccRecipient> BccRecipients { get; set; }
			
			[JsonPropertyName("from")]
			public From From { get; set; }
			
			[JsonPropertyName("sender")]
			public Sender Sender { get; set; }
			
			[JsonPropertyName("attachments")]
			public List<Attachment> Attachments { get; set; }
		}

		public class M365EmailMessage
		{
			[JsonPropertyName("message")]
			public Message Message { get; set; }

			/// <summary>
			/// When true, Graph keeps a copy in the sending mailbox's Sent Items.
			/// </summary>
			[JsonPropertyName("saveToSentItems")]
			public bool SaveToSentItems { get; set; }
		}
		
		/// <summary>
		/// The {0} placeholder is where the sending user's id or principal name goes in the Graph
		/// path.
		/// </summary>
		public const string SendMicrosoft365EmaillEndpoint = "https://graph.microsoft.com/v1.0/users/{0}/sendMail";
    }
}
