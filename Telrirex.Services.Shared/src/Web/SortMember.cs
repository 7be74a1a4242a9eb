/*
 * One sort instruction: a property name, matched ignoring case, and a direction.
 */
using System.Reflection;

namespace Telrirex.Services.Shared.Web
{
	[Obfuscation(Exclude = true)]
	public class SortMember
	{
		public string Member { get; set; }
		public SortDirection SortDirection { get; set; }
	}
}
