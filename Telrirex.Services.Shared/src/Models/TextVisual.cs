/*
 * Text visual whose body string is serialized with the base visual fields. Equality needs the base
 * comparison and an identical body, and the hash adds the body to the base hash.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Namespace = Constants.TelrirexServiceSchemaNamespace, Name = "TextVisual")]
	internal class TextVisual : VisualBase
	{
		[DataMember(Name = "body")]
		public string Body { get; set; }

		public TextVisual()
			:base(VisualType.Text)
		{
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (TextVisual)obj;

			return base.Equals(other)
				&& Body == other.Body;
		}

		public override int GetHashCode()
		{
			// A null Body contributes 0, consistent with Equals treating two null bodies as equal.
			return 0 ^ base.GetHashCode() ^ (Body != null ? Body.GetHashCode() : 0);
		}
	}
}
