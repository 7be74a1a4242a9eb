using System;
using System.Drawing;
using System.Reflection;
using System.Xml.Linq;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Contains extension methods for working with colors
    /// </summary>
    internal static class ColorExtensions
    {
        /// <summary>
        /// The XML alpha attribute
        /// </summary>
        private const string XmlAlphaAttribute = "alpha";

        /// <summary>
        /// The XML red attribute
        /// </summary>
        private const string XmlRedAttribute = "red";

        /// <summary>
        /// The XML green attribute
        /// </summary>
        private const string XmlGreenAttribute = "green";

        /// <summary>
        /// The XML blue attribute
        /// </summary>
        private const string XmlBlueAttribute = "blue";

        /// <summary>
        /// Compares the alpha/red/green/blue value to the other color
        /// </summary>
        /// <param name="color1">The color1.</param>
        /// <param name="color2">The color2.</param>
        /// <returns>System.Boolean.</returns>
        public static bool EquivalentTo(this Color color1, Color color2)
        {
            if (color1.A != color2.A)
            {
                return false;
            }

            if (color1.R != color2.R)
            {
                return false;
            }

            if (color1.G != color2.G)
            {
                return false;
            }

            if (color1.B != color2.B)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the color to an XElement object
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="elementNamespace">The element namespace.</param>
        /// <returns>A XElement object with the items set.</returns>
        public static XElement ToElement(this Color color, string elementName, string elementNamespace)
        {
            return new XElement(XName.Get(elementName, elementNamespace),
                                                        new XAttribute(XmlAlphaAttribute, color.A),
                                                        new XAttribute(XmlRedAttribute, color.R),
                                                        new XAttribute(XmlGreenAttribute, color.G),
                                                        new XAttribute(XmlBlueAttribute, color.B));
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        /// <param name="element">The XElement with the color information</param>
        /// <returns>A color with the information supplied in the XElement object</returns>
        public static Color LoadXml(XElement element)
        {
            // Opaque black is used when no attributes are given. A missing alpha attribute means
            // fully opaque.
            int alpha = 255;
            int red = 0;
            int green = 0;
            int blue = 0;

            XAttribute? attribute = element.Attribute(XName.Get(XmlAlphaAttribute));
            if (attribute != null)
            {
                // A value that fails to parse sets the channel to 0, not to its default; with
                // alpha that gives a transparent color.
                int.TryParse(attribute.Value, out alpha);
            }

            attribute = element.Attribute(XName.Get(XmlRedAttribute));
            if (attribute != null)
            {
                int.TryParse(attribute.Value, out red);
            }

            attribute = element.Attribute(XName.Get(XmlGreenAttribute));
            if (attribute != null)
            {
                int.TryParse(attribute.Value, out green);
            }

            attribute = element.Attribute(XName.Get(XmlBlueAttribute));
            if (attribute != null)
            {
                int.TryParse(attribute.Value, out blue);
            }

            // Throws ArgumentException if any parsed channel is outside 0 to 255.
            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Gets the color as a double.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>System.Double.</returns>
        public static double ToDouble(this Color color)
        {
            // The OLE form of a color is a BGR integer, so pure red becomes 255 and pure blue
            // becomes 16711680.
            return Convert.ToDouble(ColorTranslator.ToOle(color));
        }

        /// <summary>
        /// Constructs a color from a double value.
        /// </summary>
        /// <param name="color">The color as produced from <see cref="ColorExtensions.ToDouble(Color)"/></param>
        /// <returns>Color.</returns>
        [Obfuscation(Exclude = true)]
        public static Color FromDouble(double color)
        {
            // Convert.ToInt32 rounds to the nearest integer, so 255.4 becomes 255.
            return ColorTranslator.FromOle(Convert.ToInt32(color));
        }
    }
}
