using System;
using System.Drawing;
using System.Reflection;
using System.Xml.Linq;

namespace TalbeTia
{
	/// <summary>
	/// Extends the <see cref="Color"/> structure with new helper methods.
	/// </summary>
	internal static class ColorExtensions
	{
		
		private const string XmlAlphaAttribute = "alpha";
		private const string XmlRedAttribute = "red";
		private const string XmlGreenAttribute = "green";
		private const string XmlBlueAttribute = "blue";

		/// <summary>
		/// Indicates whether the two colors are equivalent. 
		/// </summary>
		/// <param name="color1">The color to compare for equivalency with <paramref name="color2"/>.</param>
		/// <param name="color2">The color to compare for equivalency with <paramref name="color1"/>.</param>
		/// <returns><c>true</c> if both colors have the same alpha, red, green and blue components; otherwise <c>false</c>.</returns>
		public static bool EquivalentTo(this Color color1, Color color2)
		{
			// Compares only the four components, so a named color and a FromArgb color with the
			// same values count as equal, unlike with Color.Equals.
			if (color1.A != color2.A) { return false; }
			if (color1.R != color2.R) { return false; }
			if (color1.G != color2.G) { return false; }
			if (color1.B != color2.B) { return false; }

			return true;
		}


		/// <summary>
		/// Serializes the <see cref="Color"/> into an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <returns>An <see cref="XElement"/> that is representative of the <see cref="Color"/>.</returns>
		public static XElement ToElement(this Color color, string elementName, string elementNamespace)
		{
			return new XElement(XName.Get(elementName, elementNamespace),
				new XAttribute(XmlAlphaAttribute, color.A),
				new XAttribute(XmlRedAttribute, color.R),
				new XAttribute(XmlGreenAttribute, color.G),
				new XAttribute(XmlBlueAttribute, color.B));
		}

		/// <summary>
		/// Initializes a new instance of <see cref="Color"/> from an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <param name="element">The <see cref="XElement"/> containing the serialized <see cref="Color"/> object.</param>
		/// <returns>A new instance of <see cref="Color"/> that is representative of <paramref name="element"/>.</returns>
		public static Color LoadXml(XElement element)
		{
			// Defaults apply to missing attributes, so an element with none loads as opaque black.
			var alpha = 255;
			var red = 0;
			var green = 0;
			var blue = 0;

			var attr = element.Attribute(XmlAlphaAttribute);
			// TryParse writes 0 when it fails, so an unparsable alpha gives a fully transparent
			// color rather than the 255 default.
			if (attr != null) { int.TryParse(attr.Value, out alpha); }

			attr = element.Attribute(XmlRedAttribute);
			if (attr != null) { int.TryParse(attr.Value, out red); }

			attr = element.Attribute(XmlGreenAttribute);
			if (attr != null) { int.TryParse(attr.Value, out green); }

			attr = element.Attribute(XmlBlueAttribute);
			if (attr != null) { int.TryParse(attr.Value, out blue); }

			// FromArgb throws ArgumentException if any value lies outside 0 to 255, for example
			// red="300".
			return Color.FromArgb(alpha, red, green, blue);
		}

		/// <summary>
		/// Converts the specified <see cref="Color"/> object to an Ole int value, as a double.
		/// </summary>
		/// <param name="color">The <see cref="Color"/> object to convert.</param>
		/// <returns>The Ole color integer equivalent of <paramref name="color"/> as a <see cref="double"/>.</returns>
		public static double ToDouble(this Color color)
		{
			// For an ordinary ARGB color, ToOle puts red in the low byte, then green, then blue,
			// and drops alpha. Pure red (255, 0, 0) becomes 255.
			return Convert.ToDouble(ColorTranslator.ToOle(color));
		}

		/// <summary>
		/// Converts a double value to its <see cref="Color"/> equivalent.
		/// </summary>
		/// <param name="color">The double value to convert.</param>
		/// <returns>The color object equivalent of <paramref name="color"/>.</returns>
		[Obfuscation(Exclude = true)]
		public static Color FromDouble(double color)
		{
			return ColorTranslator.FromOle(Convert.ToInt32(color));
		}
	}
}
