using System;
using System.Drawing;
using System.Xml.Linq;
using GartaDex;

namespace TalbeTia
{

	/// <summary>
	/// An object containing all the information that comprises a single border.
	/// </summary>
	internal class BorderInfo
	{
		/// <summary>
		/// Starting XName for the <see cref="BorderInfo"/> member of a <c>BorderCollection</c>.
		/// </summary>
		public const string XmlStartElement = "border";

		/// <summary>
		/// Attributes are written and read without a namespace, while the color child element uses
		/// the JetSchema namespace. LoadXml and ToElement must agree on both.
		/// </summary>
		private const string XmlIndexAttribute = "index";
		private const string XmlStyleAttribute = "style";
		private const string XmlWeightAttribute = "weight";
		private const string XmlColorElement = "color";

		/// <summary>
		/// Determine which side the border is displayed at.
		/// </summary>
		public BorderIndex Index { get; set; }

		/// <summary>
		/// The style of the border.
		/// </summary>
		public BorderStyle Style { get; set; }

		/// <summary>
		/// Designates the thickness of the border.
		/// </summary>
		public BorderWeight Weight { get; set; }

		/// <summary>
		/// The color of the border.
		/// </summary>
		public Color Color { get; set; }

		/// <summary>
		/// Initializes a new instance of <see cref="BorderInfo"/> with sensible default settings.
		/// defaults: BorderIndex.Left, Color.Black
		/// </summary>
		public BorderInfo() : this(BorderIndex.Left, Color.Black) { }

		/// <summary>
		/// Initializes a new instance of <see cref="BorderInfo"/> with default values set for style and weight.
		/// </summary>
		/// <param name="index">Specifies the side that the border will be drawn on.</param>
		/// <param name="color">The color of the border.</param>
		/// <remarks>Sets Style and Weight to Jet's default values. Style => BorderStyle.None Weight => BorderWeight.Thin</remarks>
		public BorderInfo(BorderIndex index, Color color)
			: this(index, BorderStyle.None, BorderWeight.Thin, color) { }

		/// <summary>
		/// Initializes a new instance of <see cref="BorderInfo"/>.
		/// </summary>
		/// <param name="index">Specifies the side that the border will be drawn on.</param>
		/// <param name="style">The style of the border.</param>
		/// <param name="weight">The thickness of the border.</param>
		/// <param name="color">The color of the border.</param>
		public BorderInfo(BorderIndex index, BorderStyle style, BorderWeight weight, Color color)
		{
			Index = index;
			Style = style;
			Weight = weight;
			Color = color;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="BorderInfo"/> from an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <param name="element">The <see cref="XElement"/> containing the serialized <see cref="BorderInfo"/> object.</param>
		/// <returns>A new instance of <see cref="BorderInfo"/> that is representative of <paramref name="element"/>.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public static BorderInfo LoadXml(XElement element)
		{
			if (element == null) { throw new ArgumentNullException("element"); }

			// Starting from the defaults (Left, None, Thin, opaque black) means any missing
			// attribute or color element keeps its default.
			var border = new BorderInfo();

			var attr = element.Attribute(XmlIndexAttribute);
			if (attr != null)
			{
				border.Index = attr.Value.GetValueFromName<BorderIndex>();
			}

			attr = element.Attribute(XmlStyleAttribute);
			if (attr != null)
			{
				border.Style = attr.Value.GetValueFromName<BorderStyle>();
			}

			attr = element.Attribute(XmlWeightAttribute);
			if (attr != null)
			{
				border.Weight = attr.Value.GetValueFromName<BorderWeight>();
			}

			var color = element.Element(XName.Get(XmlColorElement, JetSchema.Namespace));
			if (color != null)
			{
				border.Color = ColorExtensions.LoadXml(color);
			}

			return border;
		}

		/// <summary>
		/// Serializes the <see cref="BorderInfo"/> into an <see cref="XElement"/> that is adherent to JetSchema.
		/// </summary>
		/// <returns>An <see cref="XElement"/> that is reprisential of the <see cref="BorderInfo"/>.</returns>
		public XElement ToElement()
		{
			// Enum attributes are written by name, the form LoadXml passes to GetValueFromName.
			return new XElement(XName.Get(XmlStartElement, JetSchema.Namespace),
				new XAttribute(XmlIndexAttribute, Index),
				new XAttribute(XmlStyleAttribute, Style),
				new XAttribute(XmlWeightAttribute, Weight),
				Color.ToElement(XmlColorElement, JetSchema.Namespace)
				);
		}

		/// <summary>
		/// Indicates whether <paramref name="obj"/> is equivalent to this object.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare for equivalency.</param>
		/// <returns><c>true</c> if <paramref name="obj"/> is equivalent to this object; otherwise <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// If parameter is null return false.
			if (obj == null || GetType() != obj.GetType())
			{
				// Exact type check, so an instance of a derived type is never equal to a
				// BorderInfo.
				return false;
			}

			var border = (BorderInfo)obj;

			if (Index != border.Index)
			{
				return false;
			}
			if (Style != border.Style)
			{
				return false;
			}
			if (Weight != border.Weight)
			{
				return false;
			}
			// Colors are compared by component rather than by Color.Equals, so a named color and a
			// FromArgb color with the same values match.
			if (!Color.EquivalentTo(border.Color))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// Uses ToArgb to stay consistent with Equals, so colors equal by component give the
			// same hash even when one is a named color.
			return 0 ^ Index.GetHashCode() ^ Style.GetHashCode() ^ Weight.GetHashCode() ^ Color.ToArgb().GetHashCode();
		}
	}
}
