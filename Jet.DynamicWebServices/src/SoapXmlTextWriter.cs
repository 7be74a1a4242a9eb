using System.IO;
using System.Reflection;
using System.Xml;

namespace Telrirex.DynamicWebServices
{
	[Obfuscation(Exclude = true)]
	public class SoapXmlTextWriter : XmlTextWriter
	{
		public SoapXmlTextWriter(TextWriter w) : base(w)
		{
		}

		public override void WriteString(string text)
		{
			// Only text that starts with a query or queries element and declares the expected
			// namespace goes out as CDATA; all other text is escaped as usual.
			if (text.StartsWith("<query ") || text.StartsWith("<queries "))
			{
				// Write queries in their namespace as a single CDATA section so they are not escaped.
				if (text.Contains("xmlns=\"http://www.belrotia.com/jet.data.nav\""))
				{
					WriteCData(text);
					return;
				}
			}

			// Defer to base method
			base.WriteString(text);
		}
	}
}
