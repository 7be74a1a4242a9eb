using System;
using System.Net.Http;
using System.Reflection;

namespace Telrirex.DynamicWebServices
{
	/// <summary>
	/// The generated web service class implements this interface.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IOffice365Authorization
	{
		/// <summary>
		/// Settable delegates, so the token source and request authorization can be assigned at
		/// runtime.
		/// </summary>
		Func<string> GetAccessToken { get; set; }
		Action<HttpRequestMessage> AuthorizeHttpRequest { get;set; }
	}
}
