/*
 * Immutable attachment for an outgoing message: a content stream plus a file name and a content
 * type, all required.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Email
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "AttachmentInfo")]
	internal class AttachmentInfo
	{
		#region Properties


		[DataMember]
		public Stream Content { get; }

		[DataMember]
		public string FileName { get; }

		[DataMember]
		public string ContentType { get; }

		#endregion
		#region Constructors

		public AttachmentInfo(Stream content, string fileName, string contentType)
		{
			// Empty and whitespace-only names and content types are rejected, reported as
			// ArgumentNullException even when the string itself is not null.
			if(string.IsNullOrWhiteSpace(value: fileName))
			{
				throw new ArgumentNullException(paramName: nameof(fileName));
			}

			if(string.IsNullOrWhiteSpace(value: contentType))
			{
				throw new ArgumentNullException(paramName: nameof(contentType));
			}

			// The stream is stored as given and is not read or copied here, so its position and
			// lifetime stay with whoever created it.
			this.Content = content ?? throw new ArgumentNullException(paramName: nameof(content));

			this.FileName = fileName;
			this.ContentType = contentType;
		}

		#endregion
	}
}
