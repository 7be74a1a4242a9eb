/*
 * Lists the two HTTP request kinds: get and post.
 */
namespace Telrirex.DynamicWebServices
{
	internal enum HttpRequestType
	{
		get,
		post
	}
}
