/*
 * Lists four function names, used by the factory and by the function info classes.
 */
using System.Reflection;

namespace Telrirex.Functions
{
	[Obfuscation(Exclude = true)]
	public enum JetFunctionNames
	{
		NL,
		NF,
		NP,
		GL
	}
}
