/*
 * One page of items plus Total, the count of the whole unpaged list.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.Services.Shared.Web
{
	[Obfuscation(Exclude = true)]
	public class DataRequestResult<T>
	{
		public List<T> Data { get; set; }
		public int Total { get; set; }
	}
}
