/*
 * Reads typed values from XML elements and attributes, turning absent or unparsable input into
 * defaults instead of exceptions: a null node reads as an empty string, which then parses to
 * false, 0 or the enum's default.
 */
using System;
using System.Xml;

namespace GartaDex
{
	internal static class XmlUtility
	{
		public const string XmlCommonNamespace = "http://www.vendor.example/product.common";
		public const string XmlTableUINamespace = "http://www.vendor.example/product.tableUI";

		public static bool GetBoolElementValue(XmlElement element)
		{
			bool.TryParse(GetStringElementValue(element), out var result);
			return result;
		}

		public static int GetIntElementValue(XmlElement element)
		{
			int.TryParse(GetStringElementValue(element), out var result);
			return result;
		}

		public static T GetEnumElementValue<T>(XmlElement element)
		{
			var elementValue = GetStringElementValue(element);
			try
			{
				// Parsing ignores case and also accepts numeric text; on null Enum.Parse throws
				// ArgumentNullException, a subclass of ArgumentException, so that case also
				// returns default.
				return (T)Enum.Parse(typeof(T), elementValue, true);
			}
			catch (ArgumentException)
			{
				return default(T);
			}
		}

		public static string GetStringElementValue(XmlElement element)
		{
			if (element != null && element.ChildNodes.Count > 0)
			{
				// Only the first child node is read; if it is an element rather than text, its
				// Value is null.
				return element.FirstChild.Value;
			}
			else
			{
				return string.Empty;
			}
		}

		public static bool GetBoolAttributeValue(XmlAttribute attribute)
		{
			bool.TryParse(GetStringAttributeValue(attribute), out var result);
			return result;
		}

		public static int GetIntAttributeValue(XmlAttribute attribute)
		{
			int.TryParse(GetStringAttributeValue(attribute), out var result);
			return result;
		}

		public static string GetStringAttributeValue(this XmlAttribute attribute)
		{
			if (attribute == null)
				return string.Empty;

			return attribute.Value;
		}

		public static T GetEnumAttributeValue<T>(XmlAttribute attribute)
		{
			string attributeValue = GetStringAttributeValue(attribute);
			try
			{
				return (T)Enum.Parse(typeof(T), attributeValue, true);
			}
			catch (ArgumentException)
			{
				return default(T);
			}
		}
	}
}
