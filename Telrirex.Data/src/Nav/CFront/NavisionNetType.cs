/*
 * Network protocols: three with the Native prefix and four with the Sql prefix.
 */
using System.Reflection;

namespace Telrirex.Data.Nav.CFront
{
	[Obfuscation(Exclude = true)]
	internal enum NavisionNetType
	{
		NativeSecureTcp,
		NativeTcp,
		NativeNetB,
		SqlDefault,
		SqlMultiProtocol,
		SqlNamedPipe,
		SqlTcpSocket
	}
}
