/*
 * Paging and sort options for a list request; SkipAndTake treats a null Skip as 0 and a null Take
 * as 20.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.Services.Shared.Web
{
	[Obfuscation(Exclude = true)]
	public class DataRequest
	{
		public int? Take { get; set; }
		public int? Skip { get; set; }
		public List<SortMember> SortMembers { get; set; }
	}
}
