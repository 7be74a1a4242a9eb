/*
 * Marks a non-public property that is filled after deserialization by parsing the JSON strings
 * held in the public property named Source.
 */
using System;
using System.Reflection;

namespace PririNor.Web.Areas.Dashboards.Helpers
{
	[AttributeUsage(AttributeTargets.Property)]
    [System.Reflection.Obfuscation(Exclude = true)]
	internal class InternalDataMemberAttribute : Attribute
	{
		public InternalDataMemberAttribute(string source)
		{
			Source = source;
		}

		public string Source { get; set; }

		public bool IsCollection { get; set; }
	}
}
