/*
 * Creates a JetFunction from arguments, named either by string or by enum.
 */
namespace Telrirex.Functions
{
	internal interface IJetFunctionFactory
	{
		JetFunction CreateFunctionWrapper(string name, object[] args);
		JetFunction CreateFunctionWrapper(JetFunctionNames functionName, object[] args);
	}
}
