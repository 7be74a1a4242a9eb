/*
 * Extends System.Drawing.Color with three things: a channel-by-channel comparison, a round trip
 * through an XML element holding alpha, red, green and blue attributes, and conversion to and from
 * OLE color values held as doubles. ToElement and LoadXml share the four attribute-name constants,
 * so renaming one changes both the written and the read format.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Helpful extensions to Color struct.
    /// </summary>
    internal static class ColorExtensions
    {
        /// <summary>
        /// Compare two colors.
        /// </summary>
        /// <param name="color1">The first color.</param>
        /// <param name="color2">The other color.</param>
        /// <returns>True if colors are equal.</returns>
        public static bool EquivalentTo(this Color color1, Color color2)
        {
            // Only the four channels are compared; Color.Equals also weighs name and known-color
            // state, so Color.Black and Color.FromArgb(255, 0, 0, 0) differ there but are
            // equivalent here.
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

        #region XML Conversion Methods

        private const string XmlAlphaAttribute = "alpha";
        private const string XmlRedAttribute = "red";
        private const string XmlGreenAttribute = "green";
        private const string XmlBlueAttribute = "blue";

        public static XElement ToElement(this Color color, string elementName, string elementNamespace)
        {
            return
                new XElement(XName.Get(elementName, elementNamespace),
                    new XAttribute(ColorExtensions.XmlAlphaAttribute, color.A),
                    new XAttribute(ColorExtensions.XmlRedAttribute, color.R),
                    new XAttribute(ColorExtensions.XmlGreenAttribute, color.G),
                    new XAttribute(ColorExtensions.XmlBlueAttribute, color.B)
                );
        }

        public static Color LoadXml(XElement element)
        {
            // Missing attributes fall back to opaque black: alpha 255, with red, green and blue 0.
            int alpha = 255;
            int red = 0;
            int green = 0;
            int blue = 0;

            XAttribute alphaAttribute = element.Attribute(ColorExtensions.XmlAlphaAttribute);
            if (alphaAttribute != null)
            {
                // TryParse writes 0 to its out argument on failure, so an unparsable alpha becomes
                // 0 (fully transparent), not the 255 default.
                int.TryParse(alphaAttribute.Value, out alpha);
            }

            XAttribute redAttribute = element.Attribute(ColorExtensions.XmlRedAttribute);
            if (redAttribute != null)
            {
                int.TryParse(redAttribute.Value, out red);
            }

            XAttribute greenAttribute = element.Attribute(ColorExtensions.XmlGreenAttribute);
            if (greenAttribute != null)
            {
                int.TryParse(greenAttribute.Value, out green);
            }

            XAttribute blueAttribute = element.Attribute(ColorExtensions.XmlBlueAttribute);
            if (blueAttribute != null)
            {
                int.TryParse(blueAttribute.Value, out blue);
            }

            // Color.FromArgb throws ArgumentException when any parsed value lies outside 0 to 255,
            // for example red="300".
            return Color.FromArgb(alpha, red, green, blue);
        }
        #endregion XML Conversion Methods

        public static double ToDouble(this Color color)
        {
            // For colors that aren't system colors, ToOle puts red in the low byte, then green,
            // then blue, and drops alpha: FromArgb(0, 128, 255) gives 0 + 128 × 256 + 255 × 65536
            // = 16744448.
            return Convert.ToDouble(System.Drawing.ColorTranslator.ToOle(color));
        }

        // Excel calls this method because of the type
        [System.Reflection.Obfuscation(Exclude = true)]
        public static Color FromDouble(double color)
        {
            // Excel gets the ole color values from doubles
            // Use convert to int first to remove information that cannot be deciphered and is incorrect.
            return ColorTranslator.FromOle(Convert.ToInt32(color));
        }
    }
}
